/*
 * Holds the fixed table of achievement definitions for both dungeon games. When the class is first
 * touched, it splits that table into per-game arrays of definitions and of their ApiIDs, kept in
 * two dictionaries. The static constructor fills both dictionaries from All before any other
 * static member can be used, so the lookup methods never see a half-built cache. GetListByGame and
 * GetApiIdsByGame only read those dictionaries. Configure runs a duplicate-ApiID check over the
 * whole table that reports clashes through Tracer without stopping anything. All is the one source
 * for everything here, so changing an entry changes both caches and the check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELRIRA.Core.Utilities;
using System;
using BELRIRA.Core.IO;
using BELRIRA.Core.Extensions;

namespace BELRIRA.Legacy.Systems.Achievements
{
    /// <summary>
    /// All state is static and is built once per process by the static constructor and never
    /// rebuilt. Replacing elements of the All array after startup is not reflected in the caches,
    /// which hold their own arrays made by ToArray.
    /// </summary>
    class AchievementList
    {

        /// <summary>
        /// Every Yserbius definition in All passes this name as its flag argument, and every
        /// Twinion one passes TwDungeonFlag. The numbers after it in each entry are passed along
        /// with it to AchievementDefinition.
        /// </summary>
        internal const string YsDungeonFlag ="YS_DUNGEON_FLAG";
        /// <summary>
        /// Passed by every Twinion definition in All, in the same argument position as
        /// YsDungeonFlag.
        /// </summary>
        internal const string TwDungeonFlag ="TW_DUNGEON_FLAG";

        public static IEnumerable<object> AchievementDefs { get; internal set; }

        /// <summary>
        /// Maps a game ID to that game's definitions, in the order they appear in All, because
        /// Where keeps order. Only the static constructor fills it, and readers get the stored
        /// array itself, not a copy.
        /// </summary>
        private static readonly Dictionary<int, AchievementDefinition[]> _DefsByGame = new Dictionary<int, AchievementDefinition[]>();
        /// <summary>
        /// Maps a game ID to the ApiIDs of that game's definitions in _DefsByGame, index for index:
        /// element i here is the ApiID of element i there. Both dictionaries always have the same
        /// keys.
        /// </summary>
        private static readonly Dictionary<int, uint[]> _ApiIDsByGame = new Dictionary<int, uint[]>();

        /// <summary>
        /// Master table. The order of its entries sets the order inside each per-game array. Every
        /// ApiID must be unique across the whole table, not just within one game, for
        /// CheckAchievementUniqueness to stay silent. Adding an entry needs no other step, because
        /// the static constructor picks up any new GameID by itself.
        /// </summary>
        internal static readonly AchievementDefinition[] All = new[] {
            new AchievementDefinition("YS_MINES", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Miner", "In Yserbius, find three stashes left behind in the Mines.", 1, "", "", YsDungeonFlag, 2, 4, 3),
            new AchievementDefinition("YS_HALL_DOORS", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Opportunity Knocks", "In Yserbius, find three treasures in the Hall of Doors.", 1, "", "", YsDungeonFlag, 6, 7, 8),
            new AchievementDefinition("YS_TREASURY", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "All That Glitters", "In Yserbius, plunder seven stashes in the Treasury.", 1, "", "", YsDungeonFlag, 9, 10, 11, 20, 21, 18, 19),
            new AchievementDefinition("YS_BASEMENT_FOUNTAIN", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Good for what ails ye", "In Yserbius, take a sip from the Basement fountain.", 1, "", "", YsDungeonFlag, 30),
            new AchievementDefinition("YS_SECRET_RM_SECRETS", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Secreted Away", "In Yserbius, collect six secrets in the Secret Rooms.", 1, "", "", YsDungeonFlag, 24, 25, 26, 27, 28, 29),

            new AchievementDefinition("YS_KILLED_KING_CLEOWYN", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Cursed King", "In Yserbius, enter the Palace, fight the Ghost of King Cleowyn, and win.", 1, "", "", YsDungeonFlag, 143),
            new AchievementDefinition("YS_TRIAL_HARMONY", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Trial of Harmony", "In Yserbius, best the Great Corridor's Trial of Harmony.", 1, "", "", YsDungeonFlag, 34),
            new AchievementDefinition("YS_TRIAL_CHAOS", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Trial of Chaos", "In Yserbius, conquer the Great Corridor's Trial of Chaos.", 1, "", "", YsDungeonFlag, 35),
            new AchievementDefinition("YS_CLEOWYN_REST", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Dust to Dust", "In Yserbius, open the Crypt of King Cleowyn in the Mausoleum.", 1, "", "", YsDungeonFlag, 55),
            new AchievementDefinition("YS_WYN_FOUNTAIN", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "A breath of Magic", "In Yserbius, take a deep breath from the Wyn Fountain.", 1, "", "", YsDungeonFlag, 88),
            new AchievementDefinition("YS_PARAPETS_BRIDGE", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Parapets Bridge", "In Yserbius, take the ethereal bridge across the Castle Parapets.", 1, "", "", YsDungeonFlag, 135),
            new AchievementDefinition("YS_MOON_PRISIM", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Lunar Reflections", "In Yserbius, find the Moon Prism.", 1, "", "", YsDungeonFlag, 118),
            new AchievementDefinition("YS_WIZ_ROOM_PUZZLES", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "A Spelling Wiz", "In Yserbius, solve two puzzles in the Wizard Room.", 1, "", "", YsDungeonFlag, 82, 83),
            new AchievementDefinition("YS_WIZ_ROOM_KILLED_ARNAKKIAN", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "A Dread Mage Gets Their Due", "In Yserbius, challenge Arnakkian's spirit in the Wizard Room.", 1, "", "", YsDungeonFlag, 137),
            new AchievementDefinition("YS_LAB_ATTRIBUTES", 1, EAchievementCriteria.PerAccount, EAchievementVarType.AsBitfield, "Power Overwhelming", "In Yserbius, find five attribute boosts in the Labyrinth (may require multiple characters).", 1, "", "", YsDungeonFlag, 92, 93, 91, 90, 94),
            new AchievementDefinition("YS_JACK_BLACKJACK", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "A Winning Hand", "In Yserbius, return the Jack to the Blackjack Fountain in the Great Hall.", 1, "", "", YsDungeonFlag, 126),
            new AchievementDefinition("YS_ACE_CRIBBAGE", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Aces are Low", "In Yserbius, return the Ace to the Cribbage Fountain in the Great Hall.", 1, "", "", YsDungeonFlag, 127),
            new AchievementDefinition("YS_PHOENIX", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Ashes to Ashes", "In Yserbius, watch the rebirth of the Phoeinx in Labyrinth IV.", 1, "", "", YsDungeonFlag, 134, 133),
            new AchievementDefinition("YS_CASTLEGATE", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "CastleGate", "In Yserbius, open the CastleGate teleport in Labyrinth IV.", 1, "", "", YsDungeonFlag, 87),
            new AchievementDefinition("YS_ALDBORA_FRUIT", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Four Seasons", "In Yserbius, enjoy the fruit of the Aldbora tree in the Elf Villages.", 1, "", "", YsDungeonFlag, 122),
            new AchievementDefinition("YS_GEMS", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Rainbow Gems", "In Yserbius, gather gems of four different colors.", 1, "", "", YsDungeonFlag, 113, 114, 115, 116),
            new AchievementDefinition("YS_WIND_SWORD_FORGE", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Champion's Blade", "In Yserbius, forge the Wind Sword from Flex Metal in the Dwarf Kingdom.", 1, "", "", YsDungeonFlag, 112),
            new AchievementDefinition("YS_GOLDEN_BOAT", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Solar Barge", "In Yserbius, gain a golden boat in the Dwarf Kingdom.", 1, "", "", YsDungeonFlag, 117),
            new AchievementDefinition("YS_DRAGON_FOUNTAIN", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Dragon's Draught", "In Yserbius, drink deeply from the Dragon Fountain in River's End.", 1, "", "", YsDungeonFlag, 132),
            new AchievementDefinition("YS_RAINBOW_BRIDGE", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Rainbow Bridge", "In Yserbius, set foot on the Rainbow Bridge in River's End.", 1, "", "", YsDungeonFlag, 102),
            new AchievementDefinition("YS_E_K_L", 1, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Final Task", "In Yserbius, defeat En-Li-Kil.", 5, "", "", YsDungeonFlag, 106),
            new AchievementDefinition("TW_FIRST_QUEST", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Running the Gauntlet", "In Twinion, in the Gauntlet maps, find the Lava Glove and complete the First Quest.", 1, "", "", TwDungeonFlag, 128),
            new AchievementDefinition("TW_RESCUE_PARTY", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "River's Rescue", "In Twinion, in the Reservoir, encounter a struggling party of adventurers.", 1, "", "", TwDungeonFlag, 48),
            new AchievementDefinition("TW_LEARN_CHANT", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Sartiq's Chant", "In Twinion, in the Reservoir, learn Sartiq's Chant.", 1, "", "", TwDungeonFlag, 11),
            new AchievementDefinition("TW_KILL_AQUEQUS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Ending Aquequs", "In Twinion, in the Reservoir, kill Lord Aquequs.", 1, "", "", TwDungeonFlag, 10),
            new AchievementDefinition("TW_SLUICE_QUEST", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Open the Gates", "In Twinion, complete the Sluice Quest in the Falls.", 1, "", "", TwDungeonFlag, 16),
            new AchievementDefinition("TW_FOUR_ARENAS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Four Arenas", "In Twinion, in the Coliseum, complete all four Arenas.", 1, "", "", TwDungeonFlag, 18, 19, 20, 21),
            new AchievementDefinition("TW_FOUR_PATHS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Four Paths", "In Twinion, in the Queen's Palace, complete all four paths to Queen Aeowyn.", 1, "", "", TwDungeonFlag, 34, 35, 36, 37),
            new AchievementDefinition("TW_EIGHT_LANGUAGES", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Path of the Polyglot", "In Twinion, learn all eight languages in Babble.", 1, "", "", TwDungeonFlag, 38),
            new AchievementDefinition("TW_PARCHMENT_PIECE", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Picked a Parchment Piece", "In Twinion, in the Enclave, obtain the Parchment Map Piece", 1, "", "", TwDungeonFlag, 73),
            new AchievementDefinition("TW_GET_GUARDIAN", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Shields Up", "In Twinion, in AMAZEing, obtain a Guardian of Harmony or Chaos.", 1, "", "", TwDungeonFlag, 227),
            new AchievementDefinition("TW_FRONT_DOOR", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Knock Knock", "In Twinion, open the Front Door with the Front Door Key", 1, "", "", TwDungeonFlag, 220),
            new AchievementDefinition("TW_2_CHESSMASTERS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Grandmaster", "In Twinion, in Dragon's Ire, defeat both Chessmasters.", 1, "", "", TwDungeonFlag, 124, 123),
            new AchievementDefinition("TW_BALLROOM_ENTR", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "May I have this dance?", "In Twinion, in Tipekans, use the Sapphire Lockpick to reveal the path to the Ballroom entrance.", 1, "", "", TwDungeonFlag, 221),
            new AchievementDefinition("TW_SNAKE_CHARM", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Charmed, I'm sure", "In Twinion, in Twinion Keep, obtain the Snake Charm", 1, "", "", TwDungeonFlag, 222),
            new AchievementDefinition("TW_WHOLE_MAP", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "X marks the Spot", "In Twinion, in the Cartography Shop, fuse the four fragments to make the Whole Map.", 1, "", "", TwDungeonFlag, 60),
            new AchievementDefinition("TW_HOCUS_POCUS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Toil and Trouble", "In Twinion, complete Hocus Pocus by finding the Eye of a Newt and Bat Wing, and returning to Faerlun. ", 1, "", "", TwDungeonFlag, 120),
            new AchievementDefinition("TW_STARBURST", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Has a nice Ring to It", "In Twinion, obtain the Starburst Ring", 1, "", "", TwDungeonFlag, 224),
            new AchievementDefinition("TW_BETTER_END", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Happily Ever After", "In Twinion, drink from the Fountain of the Better End", 1, "", "", TwDungeonFlag, 150),
            new AchievementDefinition("TW_OST_GAMB", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Well Done, Dragon", "In Twinion, in Dragon's Flame, end the feud between Osterog and Gambril.", 1, "", "", TwDungeonFlag, 88),
            new AchievementDefinition("TW_EYE_CIRC", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Eye in the Sky", "In Twinion, in the Celestial Boundary, catch a glimpse of the Eye of Circinus.", 1, "", "", TwDungeonFlag, 225),
            new AchievementDefinition("TW_FIVE_RINGS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Greatest Triumph", "In Twinion, in Spheres Asunder, return the fitfh Dralkarian Ring to Aeowyn.", 1, "", "", TwDungeonFlag, 223),
            new AchievementDefinition("TW_DISS_WALL", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Phasers on Disseminate", "In Twinion, in Dissemination, make use of the Rod of Dissemination", 1, "", "", TwDungeonFlag, 226),
            new AchievementDefinition("TW_COMPLETE_DISS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "The Final Countdown", "In Twinion, complete Dissemination and enter The Gateway.", 1, "", "", TwDungeonFlag, 194),
            new AchievementDefinition("TW_WEAP_GODS", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Choose Wisley", "In Twinion, in the Gateway, choose a Weapon of the Gods", 1, "", "", TwDungeonFlag, 219),
            new AchievementDefinition("TW_WINNER", 2, EAchievementCriteria.PerPlayer, EAchievementVarType.AsBitfield, "Hall of Heroes", "In Twinion, take on the final foe.", 6, "", "", TwDungeonFlag, 106)
        };

        /// <summary>
        /// Returns false and sets defs to null when no definition in All has this game ID. On
        /// success, defs is the cached array shared by all callers, so writing into it changes what
        /// every later caller sees.
        /// </summary>
        internal static bool GetListByGame(int gameID, out AchievementDefinition[] defs)
        {
            return _DefsByGame.TryGetValue(gameID, out defs);
        }

        /// <summary>
        /// Same contract as GetListByGame, but for the parallel ApiID array, so a caller holding
        /// both arrays for one game can pair them by index.
        /// </summary>
        internal static bool GetApiIdsByGame(int gameID, out uint[] apidids)
        {
            return _ApiIDsByGame.TryGetValue(gameID, out apidids);
        }

        // Handles per-game caching of AchievementDefs
        static AchievementList()
        {
            // Cache the lists; this does preload-caching, not just-in-time
            foreach (var gameID in All.Select(d => d.GameID).Distinct())
            {
                // Where keeps the order of All, and ToArray makes a separate array per game.
                // Example: if All held definitions A, B and C with game IDs 1, 2 and 1, Distinct
                // yields 1 then 2, and this line stores [A, C] under 1 and [B] under 2.
                _DefsByGame[gameID] = All.Where(d => d.GameID == gameID).ToArray();
                // Built from the array just stored rather than from All, so its order matches that
                // array exactly. In the example above, this stores [A.ApiID, C.ApiID] under 1.
                _ApiIDsByGame[gameID] = _DefsByGame[gameID].Select(d => d.ApiID).ToArray();
            }
        }

        /// <summary>
        /// Runs startup checks. Calling it first triggers the static constructor, so the caches
        /// already exist when the check runs, and the check leaves them unchanged.
        /// </summary>
        public static void Configure()
        {
            CheckAchievementUniqueness();
        }

        /// <summary>
        /// Compares every definition against the whole table, so the cost grows with the square of
        /// its size: 51 entries give 2,601 predicate calls. Every member of a clash is reported, so
        /// two definitions sharing an ApiID produce two errors, and three produce three.
        /// </summary>
        static void CheckAchievementUniqueness()
        {
            foreach (var def in All)
            {
                // The count includes def itself, hence the test for more than one. Only an error
                // is logged: nothing throws, and the caches stay built with the duplicates in
                // them, so the clash shows up only in the trace output.
                if (All.Where(d => d.ApiID == def.ApiID).Count() > 1)
                    Tracer.Error($"Achievements: '{def.Name}' has duplicate ID '{def.ApiID}'. Must change NameApi.");
            }
        }
    }
}
