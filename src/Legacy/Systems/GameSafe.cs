using System;

namespace BELRIRA.Legacy.Systems
{
    internal static class GameSafe
    {
        private const string InvalidMapName = "????";

        public static void Initialize()
        {
            EventSink.GalleryListReceived += new GalleryListReceivedHandler(EventSink_GalleryListReceived);
            EventSink.WorldEnter += new WorldEnterHandler(EventSink_WorldEnter);

            GameID = 0;
        }

        private static void EventSink_GalleryListReceived(Packets.Gallery.SmsgGalleryListAck p)
        {
            GameID = p.GameID;
        }

        private static void EventSink_WorldEnter(Serial serial, int gameID, int accountTimeSeconds, DateTime loginTimeUtc, float characterTimeSeconds)
        {
             GameID = GameID;
        }

        internal static int GameID { get; private set; }

        internal static string MapName(int mapIndex)
        {
            if (mapIndex < 0)
                return InvalidMapName;

            Localized sMapNames;

            switch (GameID)
            {
                case 1: sMapNames = AutoLocalizeNumbers.Localize(9000); break;
                case 2: sMapNames = AutoLocalizeNumbers.Localize(9001); break;
                default: return InvalidMapName;
            }

            if (mapIndex >= sMapNames.ArrayLength)
                return InvalidMapName;

            return sMapNames[mapIndex];
        }

        internal static string TexturePath(string texturePath)
        {
            switch (GameID)
            {
                case 1: texturePath = @"Yserbius\" + texturePath; break;
                case 2: texturePath = @"Twinion\" + texturePath; break;
                default: return null;
            }

            return texturePath;
        }
    }
}
