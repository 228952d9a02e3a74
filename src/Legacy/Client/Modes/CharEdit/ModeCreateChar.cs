/*
 * Character creation mode bound to one gallery slot. OnDone disables the controls and sends a
 * creation packet built from the base state. On success the server's reply returns to the gallery.
 * For the two name errors it re-enables the controls so the player can retry. Any other response
 * shows a message box whose OK button returns to the gallery.
 */
using BELRIRA.Core;
using BELRIRA.Core.Modes;
using BELRIRA.Packets.Entities;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets.Gallery;
using static BELRIRA.Core.UI.Controls.Msgbox;

namespace BELRIRA.Legacy.Client.Modes.CharEdit
{
	internal class ModeCreateChar : AModeCharEdit
	{
		#region Fields

		private readonly int _GallerySlot;
		/// <summary>
		/// Kept for the same-slot name message; the base also stores the same value as PresetName.
		/// </summary>
		private readonly string _ExistingName;
		
		#endregion

		internal ModeCreateChar(int gameID, int gallerySlot, string existingName) : base(gameID, true, existingName)
		{
			this._GallerySlot = gallerySlot;
			this._ExistingName = existingName;

			EventSink.GalleryCreateCharacterAck += this.EventSink_CreateCharacterAck;
		}

		/// <summary>
		/// Base teardown runs first, then this mode's own acknowledgement subscription is released.
		/// </summary>
		protected sealed override void OnDispose()
		{
			base.OnDispose();

			EventSink.GalleryCreateCharacterAck -= this.EventSink_CreateCharacterAck;
		}

		private void EventSink_CreateCharacterAck(CreateCharResponse reason)
		{
			if (reason == CreateCharResponse.Success)
			{
				CoreBusServices.Get<CoreKernel>().LoadMode(new ModeGallery(this._GallerySlot));
				return;
			}

			if (reason == CreateCharResponse.NameUniqueRequirement)
			{
				this.EnableControls();

				Show("The name '" + this.IdentityName + "' is unavailable.");
				return;
			}

			if (reason == CreateCharResponse.NameSameSlotRequirement)
			{
				this.EnableControls();

				Show("This character must have the name '" + this._ExistingName + "'.");
				return;
			}

			// Unexpected responses show the response name and leave the controls disabled, so the
			// OK button is the only way back.
			Show(string.Format("The server encountered an error of type {0} while creating the character. You will now return to the gallery.", (object)reason), new MsgboxBtnDef((string)AutoLocalizeNumbers.Localize(69), new MsgboxAction(this.MsgBoxError_OnClickOK)));
		}

		private void MsgBoxError_OnClickOK(AMsgbox msgbox)
		{
			CoreBusServices.Get<CoreKernel>().LoadMode(new ModeGallery(this._GallerySlot));
		}

		#region Overrides

		protected override void OnDone()
		{
			this.DisableControls();

			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgGalleryCreate(_GallerySlot, this.IdentityName, this.IdentityEpithet, this.IdentityRace, this.IdentityClass, this.IdentityAlignment, this.AttributePointAllocations, this.Appearance, this.Spells, this.Skills));
		}
		
		protected override void OnCancel()
		{
			CoreBusServices.Get<CoreKernel>().LoadMode(new ModeGallery(this._GallerySlot));
		}

		#endregion
	}
}
