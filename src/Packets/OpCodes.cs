/*
 * Defines the integer message codes shared by client and server. Both directions share one numeric
 * space that is grouped into feature blocks. A request and its reply mostly sit on adjacent
 * numbers, usually with the client code even and the server code odd, as with CMSG_LOGIN 4 and
 * SMSG_LOGIN_ACK 5. Being public const, the values are compiled into every referencing assembly,
 * so changing one means rebuilding both sides.
 */
namespace BELRIRA.Packets
{
    /// <summary>
    /// A class of constants
    /// </summary>
    public static class OpCodes
    {
        // client -> server
        public const int CMSG_VERSION = 0;
        /// <summary>
        /// Encryption and login each pair a client code with the server reply one higher: 2 to 3
        /// and 4 to 5.
        /// </summary>
        public const int CMSG_ENCRYPTION = 2;
        public const int CMSG_LOGIN = 4;
        /// <summary>
        /// The heartbeat reverses the usual order: the server sends 6 and the client replies on 7.
        /// </summary>
        public const int CMSG_HEARTBEAT_RESPONSE = 7;
        public const int CMSG_DISCONNECT = 9;
        /// <summary>
        /// Answers SMSG_AGREEMENT_REQ, which is one lower at 12.
        /// </summary>
        public const int CMSG_AGREEMENT_ACK = 13;
        public const int CMSG_EMAIL = 14;
        public const int CMSG_CLIENT_STACK_TRACE = 15;
        public const int CMSG_SELECT_GAME = 17;     // after receiving SMSG_SELECT_GAME_ALLOWED
        /// <summary>
        /// From 21 to 31 each request has its reply one above: log 21/22, account note 24/25,
        /// account data 26/27, health 28/29 and speed-run data 30/31.
        /// </summary>
        public const int CMSG_LOG_REQUEST = 21;
        public const int CMSG_ACCOUNT_NOTE = 24;
        public const int CMSG_ACCOUNT_DATA_REQUEST = 26;
        public const int CMSG_HEALTH_REQUEST = 28;
        public const int CMSG_SPEEDRUNDATA_REQUEST = 30;
        public const int CMSG_CHANGE_LOCATION = 32;
        /// <summary>
        /// The client sends messages on 34, while the server uses 33 for plain text and 35 for
        /// localized text.
        /// </summary>
        public const int CMSG_MESSAGE = 34;
        public const int CMSG_AFK_UPDATE = 37;
        /// <summary>
        /// Context menus start on the server: SMSG_CONTEXT_MENU_SHOW (38) opens one and this code
        /// reports the click. Prompts follow the same pattern, 40 then 41.
        /// </summary>
        public const int CMSG_CONTEXT_MENU_CLICK = 39;
        public const int CMSG_PROMPT_RESPONSE = 41;
        /// <summary>
        /// This is the last session code, and gallery codes start at 64.
        /// </summary>
        public const int CMSG_LOCALIZATION_MISSING = 42;

        // history
        public const int CMSG_GALLERY_LIST = 64;
        /// <summary>
        /// Gallery codes 64..71 alternate, with each even client request answered by the odd ack
        /// one above it.
        /// </summary>
        public const int CMSG_GALLERY_DELETE_CHARCTER = 66;
        public const int CMSG_GALLERY_CREATE_CHARACTER = 68;
        public const int CMSG_GALLERY_CHOOSE_CHAR = 70;

        // actors
        public const int CMSG_ACTOR_UPDATE_REQUEST = 96;

        // world stuff
        public const int CMSG_WORLD_DROP_ITEM = 98;
        /// <summary>
        /// World item requests 98, 100 and 102 are answered at 99, 101 and 103.
        /// SMSG_WORLD_ITEM_CONTENTS_CHANGED (104) is server-only.
        /// </summary>
        public const int CMSG_WORLD_PICKUP_ITEM = 100;
        public const int CMSG_WORLD_ITEM_CONTENTS = 102;

        // keep
        public const int CMSG_KEEP_UPDATE = 129;
        /// <summary>
        /// The keep block spans 128..137. The server enters it with 128, and the buy, sell,
        /// container and bank requests 130..136 each get the next number as their reply.
        /// </summary>
        public const int CMSG_VENDOR_BUY_ITEM = 130;
        public const int CMSG_VENDOR_SELL_ITEM = 132;
        public const int CMSG_VENDOR_CONTAINER_REQ = 134;
        public const int CMSG_BANK_EXPAND_REQUEST = 136;

        // communication
        public const int CMSG_BULLETIN_MSG = 144;
        /// <summary>
        /// Communication spans 144..152: bulletin 144/145, guild 146/147, an invite sent at 148 and
        /// answered at 149, and records 151/152. Code 150 is server-only.
        /// </summary>
        public const int CMSG_GUILD_MSG = 146;
        public const int CMSG_GUILD_INVITE_RESPONSE = 149;
        public const int CMSG_RECORDS_MSG = 151;

        // dungeon
        public const int CMSG_DUNGEON_MOVE_REQ = 258;
        /// <summary>
        /// Dungeon codes 256..285 do not follow the even/odd rule: the move request (258) sits
        /// above SMSG_DUNGEON_MOVE (257) and below its denial (260).
        /// </summary>
        public const int CMSG_DUNGEON_CHG_FACE_REQ = 259;
        public const int CMSG_DUNGEON_USE_SKILL = 262;
        public const int CMSG_DUNGEON_USE_ITEM = 264;
        public const int CMSG_DUNGEON_TRADE_ITEM = 275;
        /// <summary>
        /// Challenges run client request 277, then server SMSG_DUNGEON_CHALLENGE 278, then client
        /// response 279.
        /// </summary>
        public const int CMSG_DUNGEON_CHALLENGE_REQUEST = 277;
        public const int CMSG_DUNGEON_CHALLENGE_RESPONSE = 279;
        public const int CMSG_DUNGEON_STATUS_CHANGED = 281;
        public const int CMSG_DUNGEON_AUTOMAP_DATA_REQ = 283;
        public const int CMSG_DUNGEON_AUTOMAP_DATA = 284;

        // party
        public const int CMSG_PARTY_JOIN_REQUEST = 320;
        /// <summary>
        /// Party codes span 320..326: join request 320, server request 321, join response 322 and
        /// update 323. Leader, kick and leave follow with no replies of their own.
        /// </summary>
        public const int CMSG_PARTY_JOIN_RESPONSE = 322;
        public const int CMSG_PARTY_LEADER = 324;
        public const int CMSG_PARTY_KICK = 325;
        public const int CMSG_PARTY_LEAVE = 326;

        // battle
        public const int CMSG_BATTLE_STATE_ACK = 385;
        /// <summary>
        /// Battle codes 384..390 interleave the two sides: state 384 is acked at 385, party-ready
        /// 386 is followed by the action choice 387, round 388 is answered at 389, and the battle
        /// ends on 390.
        /// </summary>
        public const int CMSG_BATTLE_CHOOSE_ACTION = 387;
        public const int CMSG_BATTLE_ROUND_PLAYED = 389;
        /// <summary>
        /// Pairs with SMSG_DEVKIT at 497.
        /// </summary>
        public const int CMSG_DEVKIT = 496;
        /// <summary>
        /// Site codes 512..539 pair with replies one higher: connect, disconnect, confirm email,
        /// reset password, player count and live data. Config request 536 pairs with
        /// SMSG_SITE_CONFIG_GET 537. Endpoint 516, config set 538 and shutdown 539 have no reply
        /// code here.
        /// </summary>
        public const int CMSG_SITE_CONNECT = 512;
        public const int CMSG_SITE_DISCONNECT = 514;
        public const int CMSG_SITE_ENDPOINT = 516;
        public const int CMSG_SITE_CONFIRM_EMAIL = 528;
        public const int CMSG_SITE_RESET_PASSWORD = 530;
        public const int CMSG_SITE_PLAYERCOUNT = 532;
        public const int CMSG_SITE_LIVEDATA = 534;
        public const int CMSG_SITE_CONFIG_REQUEST = 536;
        public const int CMSG_SITE_CONFIG_SET = 538;
        public const int CMSG_SITE_SHUTDOWN = 539;






        // server -> client
        public const int SMSG_VERSION_ACK = 1;              // response to CMSG_VERSION
        public const int SMSG_ENCRYPTION = 3;               // response to CMSG_ENCRYPTION
        public const int SMSG_LOGIN_ACK = 5;                // response to CMSG_LOGIN
        public const int SMSG_HEARTBEAT = 6;                // answered by CMSG_HEARTBEAT_RESPONSE
        public const int SMSG_PING = 8;
        public const int SMSG_DISCONNECT_ACK = 10;          // used to confirm a CMSG_DISCONNECT
        public const int SMSG_KICK = 11;                    // boot a user with log message
        public const int SMSG_AGREEMENT_REQ = 12;           // server requests to check current agreement revision
        public const int SMSG_SELECT_GAME_ALLOWED = 16;     // upon login if multiple games are enabled
        public const int SMSG_SELECT_GAME_ACK = 18;         // response to CMSG_SELECT_GAME
        public const int SMSG_LOGOUT_TO_GALLERY_ACK = 19;
        public const int SMSG_FEATURES_ENABLED = 20;        // enable functionalities that aren't in prior deployment
        public const int SMSG_LOG_REQUEST_ACK = 22;
        /// <summary>
        /// Pushes such as the achievement update (23) have no CMSG partner.
        /// </summary>
        public const int SMSG_ACHIEVEMENT_UPDATE = 23;
        public const int SMSG_ACCOUNT_NOTE = 25;
        public const int SMSG_ACCOUNT_DATA_RESPONSE = 27;
        public const int SMSG_HEALTH_RESPONSE = 29;
        public const int SMSG_SPEEDRUNDATA_RESPONSE = 31;
        public const int SMSG_MESSAGE = 33;
        public const int SMSG_MESSAGE_LOCALIZED = 35;
        public const int SMSG_PLAY_SOUND = 36;
        public const int SMSG_CONTEXT_MENU_SHOW = 38;
        public const int SMSG_PROMPT_SHOW = 40;             // inform client to request input from them

        // history
        public const int SMSG_GALLERY_LIST_ACK = 65;
        public const int SMSG_GALLERY_DELETE_CHARACTER_ACK = 67;
        public const int SMSG_GALLERY_CREATE_CHARACTER_ACK = 69;
        public const int SMSG_GALLERY_CHOOSE_CHAR_ACK = 71;

        // actors
        public const int SMSG_ACTOR_UPDATE = 97;

        // world
        public const int SMSG_WORLD_DROP_ITEM_ACK = 99;
        public const int SMSG_WORLD_PICKUP_ITEM_ACK = 101;
        public const int SMSG_WORLD_ITEM_CONTENTS_ACK = 103;
        public const int SMSG_WORLD_ITEM_CONTENTS_CHANGED = 104;

        // keep
        public const int SMSG_KEEP_ENTER = 128;             // push into a "keep" state - do whatever you need to do to show the store, equipped items, etc
        public const int SMSG_VENDOR_BUY_ITEM_ACK = 131;
        public const int SMSG_VENDOR_SELL_ITEM_ACK = 133;
        public const int SMSG_VENDOR_CONTAINER_SERIAL = 135;
        public const int SMSG_BANK_EXPAND_RESPONSE = 137;

        // communication
        public const int SMSG_BULLETIN_MSG = 145;           // response to CMSG_BULLETIN_MSG
        public const int SMSG_GUILD_MSG = 147;
        public const int SMSG_GUILD_INVITE = 148;
        public const int SMSG_SOCIAL_ALL_SERIALS = 150;
        public const int SMSG_RECORDS_MSG = 152;

        // dungeon
        public const int SMSG_DUNGEON_MAP = 256;            // sent to client on level entrance: shows map details that player has memorized
        public const int SMSG_DUNGEON_MOVE = 257;
        public const int SMSG_DUNGEON_MOVE_DENY = 260;
        public const int SMSG_DUNGEON_REMOVE_ENTITY = 261;
        public const int SMSG_DUNGEON_USE_SKILL_ACK = 263;
        public const int SMSG_DUNGEON_USE_ITEM_ACK = 265;
        public const int SMSG_DUNGEON_MAP_DIFF = 270;       // sent to client on movement - updates map data in players' memory
        public const int SMSG_DUNGEON_EXPLORE_FLOATING_TEXT = 271; // show floating text for unexplored direction
        public const int SMSG_DUNGEON_SHOW_SECRETS = 272;   // make secrets appear in automap
        public const int SMSG_DUNGEON_EXIT = 273;           // tell character they are leaving a dungeon
        public const int SMSG_DUNGEON_DEATH = 274;          // tell character they have died, exited dungeon, etc
        public const int SMSG_DUNGEON_PORTRAIT = 276;       // open up the portrait of the player being challenged by client
        public const int SMSG_DUNGEON_CHALLENGE = 278;      // open battle portrait
        public const int SMSG_DUNGEON_AUTOMAP_UPDATE = 280;
        public const int SMSG_DUNGEON_SHOW_LOOT = 282;
        public const int SMSG_DUNGEON_AUTOMAP_DATA_REQ = 283;
        public const int SMSG_DUNGEON_AUTOMAP_DATA = 285;

        // party
        public const int SMSG_PARTY_REQUEST = 321;
        public const int SMSG_PARTY_UPDATE = 323;

        // battle
        public const int SMSG_BATTLE_STATE = 384;                  // context data for board state - sprite indeces, positioning, etc
        public const int SMSG_BATTLE_PARTY_READY = 386;
        public const int SMSG_BATTLE_ROUND = 388;                   // used to render battle engine board, played per round until battle ends
        public const int SMSG_BATTLE_END = 390;                    // end battle

        // dev kit
        public const int SMSG_DEVKIT = 497;
        public const int SMSG_SITE_CONNECT_ACK = 513;
        public const int SMSG_SITE_DISCONNECT = 515;
        public const int SMSG_SITE_CONFIRM_EMAIL = 529;
        public const int SMSG_SITE_RESET_PASSWORD = 531;
        public const int SMSG_SITE_PLAYERCOUNT = 533;
        public const int SMSG_SITE_LIVEDATA = 535;
        public const int SMSG_SITE_CONFIG_GET = 537;
    }
}
