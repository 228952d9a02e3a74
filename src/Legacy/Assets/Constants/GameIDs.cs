/*
 * Game ids are bit flags (1, 2, 4), and MedievaLands is 7, all three bits together. The helpers
 * map an id to a player type or an item type, and check whether an item's flags include a game.
 */
using System;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Entities.Twinion;

namespace BELRIRA.Legacy.Assets.Constants
{
    internal static class GameIDs
    {
        public const int NotDefined            =  0;
        public const int  Yserbius             =     1;
        public const int    Twinion            =     2;
        public const int     Cawdor            =     4;
        public const int MedievaLands          =     7;

        /// <summary>
        /// Only Yserbius and Twinion have player types; Cawdor, MedievaLands and 0 throw.
        /// </summary>
        internal 
        static Type GetPlayerType(int gameID)
        {
            switch(gameID)
            {
                case Yserbius:  return typeof(YsPlayer);
                case Twinion :  return typeof(TwPlayer);
            }
            throw new Exception(string.Format("Unable to find a player type for gameID=={0}",gameID));
        }
        
        internal 
        static Type GetItemType(int gameID)
        {
            // Any id that shares a bit with 7 gets YsItem, so 1, 2, 4 and 7 all work; only an id
            // with none of those bits, such as 0, throws.
            if((gameID & MedievaLands)!=0) return typeof(YsItem);
            throw new Exception(string.Format("Unable to find an item type for gameID=={0}",gameID));
        }

        /// <summary>
        /// Item 3 belongs to game 2 because 3 &amp; 2 = 2; item 4 does not because 4 &amp; 2 = 0.
        /// </summary>
        internal 
        static bool IsItemForGame(int itemID, int gameID)
        {
            return ((itemID & gameID)!=0);
        }
    }
}
