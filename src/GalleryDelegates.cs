/*
 * Declares the callbacks for the gallery's create-character reply and list reply.
 */
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets.Gallery;

namespace BELRIRA
{
	internal delegate void GalleryCreateCharacterAckHandler(CreateCharResponse reason);
	internal delegate void GalleryListReceivedHandler(SmsgGalleryListAck p);
}
