/*
 * Defines the fixed numbers the legacy layer shares: enums for sounds, login results, loot,
 * message kinds, movement, portraits, bulletin and records message kinds, target kinds and use
 * timing, plus a static class of int index constants for skills, spells and numbered flags.
 * Nothing here holds state or runs logic. Every value is a compile-time constant, so other code
 * depends on the exact numbers. Where an enum member has no explicit value, its number comes from
 * its position, so inserting or reordering such members shifts every later value.
 */
using System;

namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// None is 0 and each later member is the previous value plus one, so UI_Button_Yes is 1 and
	/// Move_Blocked is 9; blank lines only group members and do not affect the count, so adding a
	/// sound anywhere but the end renumbers every sound after it.
	/// </summary>
	public enum ELegacySound
	{
		None = 0,
		UI_Button_Yes,
		UI_Button_No,
		UI_Button_Big,
		UI_Sheet_Open,
		UI_Sheet_Close,
		UI_Box_Open,
		UI_Box_Close,
		UI_Stinger_LevelUp,

		Move_Blocked,
		Move_Door,
		Move_Change_Map,

		Items_Inv_Pickup,
		Items_Inv_Drop,
		Items_Potion_Use,
		/// <summary>
		/// These two UI members sit in the item group, so they follow Items_Potion_Use (14) and
		/// take 15 and 16.
		/// </summary>
		UI_Coins_Bag_1,
		UI_Coins_Bag_2,

		Combat_Hit1,
		Combat_Hit2,
		Combat_Bow2,

		Spells_Attack_Blast1,
		Spells_Attack_Blast2,
		Spells_Attack_Blast3,
		Spells_Attack_Curse1,
		Spells_Attack_Curse2,
		Spells_Attack_Curse3,
		Spells_Attack_Curse4,
		Spells_Attack_Curse5,
		Spells_Attack_Lightning,
		Spells_Attack_StormWind,

		Spells_Defense_Aura,
		Spells_Defense_EnergyField,
		Spells_Defense_LightShroud,
		Spells_Defense_Shield,

		Spells_Effect_Deflect,

		Spells_Explore_Teleport,
		Spells_Explore_TrueSeeing,

		Spells_Mod_Bless,
		Spells_Mod_Cure,
		Spells_Mod_Heal,
		Spells_Mod_Refresh,
		Spells_Mod_Resist,
		Spells_Mod_Resuscitate,
		Spells_Mod_Revive,

		Skills_Lockpick_Fail,
		/// <summary>
		/// Last member, at 45; a sound appended after it is the only kind of addition that leaves
		/// every existing value unchanged.
		/// </summary>
		Skills_Lockpick_Success
	}

	/// <summary>
	/// Backed by short, so values fit a 16-bit field; Success is pinned at 1 and the rest count up
	/// from it, making Invalid 2 and TooYoung 8.
	/// </summary>
	public enum ELoginAttemptResponseCodes : short
	{
		/// <summary>
		/// A zeroed or never-assigned field of this type reads as Unhandled, because 0 is the
		/// default for any enum.
		/// </summary>
		Unhandled = 0,
		Success = 1,
		Invalid,
		InUse,
		Blocked,
		BadProtocol,
		AccountLimit,
		Lockdown,
		TooYoung
	}

	/// <summary>
	/// Stored as a byte and declared without an access modifier, so it is internal to its assembly;
	/// None is the 0 default.
	/// </summary>
	enum ELootType : byte
	{
		None = 0,
		Dungeon = 1,
		Encounter = 2
	}

	/// <summary>
	/// Every value is explicit and the range has gaps: 10 to 15 are unassigned and
	/// ClientOnly_WhisperReply stands alone at 518, so casting an arbitrary int can give a value
	/// that matches no member.
	/// </summary>
	public enum EMessageType
	{
		Flavor = 1,
		System = 2,
		Speech = 3,
		Party = 4,
		Guild = 5,
		Whisper = 6,
		Emote = 7,
		Global = 8,
		System_NotPersistedBetweenModes = 9,
		
		Combat = 16,
		Combat_Harmful = 17,
		Combat_Beneficial = 18,
		HealthRestore_Blue = 19,
		ManaRestore_Purple = 20,

		Achievement_Yellow = 21,
		Guild_Achievement_Yellow = 22,
		Party_Achievement_Yellow = 23,

		ClientOnly_WhisperReply = 518,
	}

	/// <summary>
	/// Implicit numbering gives TurnLeft 1, Forward 2, TurnRight 3, Left 4, Back 5 and Right 6,
	/// with None as the 0 default.
	/// </summary>
	enum EMoveActionType
	{
		None = 0,
		TurnLeft,
		Forward,
		TurnRight,
		Left,
		Back,
		Right
	}

	/// <summary>
	/// There is no 0 member, so a default value of this type matches neither name; RogueGallery is
	/// 2.
	/// </summary>
	enum EPortraitType
	{
		Picture = 1,
		RogueGallery
	}

	/// <summary>
	/// Paired members alternate from 0 to 5, and the five members without a pair take 6 to 10.
	/// </summary>
	enum ESocialBulletinMsgType
	{
		Cmsg_BoardList_Request = 0,
		Smsg_BoardList_Response,

		Cmsg_BoardIndex_Request,
		Smsg_BoardIndex_Response,

		Cmsg_ThreadContents_Request,
		Smsg_ThreadContents_Response,

		Cmsg_CreatePost_Request,
		Cmsg_EditPost_Request,
		Cmsg_CreateThread_Request,
		Cmsg_DeleteThread_Request,
		Cmsg_DeletePost_Request,

		/// <summary>
		/// Pinned at 127, so members inserted above it leave its value unchanged.
		/// </summary>
		Smsg_Cancel = 127
	}

	/// <summary>
	/// Same layout as the bulletin set: two pairs at 0 to 3, then Smsg_Error pinned at 127.
	/// </summary>
	enum ESocialRecordsMsgType
	{
		Cmsg_RecordIndex_Request = 0,
		Smsg_RecordIndex,

		Cmsg_RecordListPage_Request,
		Smsg_RecordListPage,

		Smsg_Error = 127
	}

	/// <summary>
	/// None is 0 and the five kinds follow as 1 to 5; unlike ETypeOfTarget below, a default value
	/// here names a member.
	/// </summary>
	enum ETargetType
	{
		None = 0,
		PhysicalAttack,
		UseSkillAlly,
		UseSkillEnemy,
		UseItemAlly,
		UseItemEnemy
	}

	/// <summary>
	/// Starts at Self = 1 and counts up to EnemyOneMage = 8; there is no 0 member, so a default
	/// value matches no name.
	/// </summary>
	public enum ETypeOfTarget
	{
		Self = 1,
		AllyOne,
		AllyAll,
		EnemyOne,
		EnemyGroup,
		EnemyAll,
		EnemyGroupUndead,
		EnemyOneMage
	}

	/// <summary>
	/// Also starts at 1: Passive 1, AnyTime 2, OutOfCombat 3, InCombatOnly 4. A value of 0 names
	/// nothing.
	/// </summary>
	public enum ETypeOfUse
	{
		Passive = 1,
		AnyTime,
		OutOfCombat,
		InCombatOnly
	}

	/// <summary>
	/// Named int index values. Because they are const, each value is copied into any compiled code
	/// that uses it, so changing one requires rebuilding every assembly that reads it. The skill,
	/// spell and flag groups reuse the same numbers: SKILL_BARD and SPELL_AURA are both 12. The
	/// value alone therefore does not say which group it came from.
	/// </summary>
	public static class TwIndexes
	{
		#region Skills
		/// <summary>
		/// Skill indexes run from 0 to 23 with no gaps, in blocks of four separated by blank lines.
		/// </summary>
		public const int SKILL_ATHLETICS = 0;
		public const int SKILL_CLUBS_AND_AXES = 1;
		public const int SKILL_BERSERKER = 2;
		public const int SKILL_PURSUIT = 3;

		public const int SKILL_LEADERSHIP = 4;
		public const int SKILL_SWORDSMANSHIP = 5;
		public const int SKILL_BINDING = 6;
		public const int SKILL_INTIMIDATE = 7;

		public const int SKILL_ARCHERY = 8;
		public const int SKILL_STAMINA = 9;
		public const int SKILL_FURTIVENESS = 10;
		public const int SKILL_READ_TRACKS = 11;

		public const int SKILL_BARD = 12;
		public const int SKILL_DETECT = 13;
		public const int SKILL_LOCKPICK = 14;
		public const int SKILL_PICKPOCKET = 15;

		public const int SKILL_MARTIAL_ARTS = 16;
		public const int SKILL_DEFLECT_MAGIC = 17;
		public const int SKILL_MEDIC = 18;
		public const int SKILL_REVERIE = 19;

		public const int SKILL_RUNE_READING = 20;
		public const int SKILL_STAFF = 21;
		public const int SKILL_CHANNEL = 22;
		public const int SKILL_DEEP_TRANCE = 23;

		/// <summary>
		/// Takes 24, the next number after the last skill, so it extends the skill numbering
		/// without a SKILL_ name.
		/// </summary>
		public const int MANA_RESTORE = 24;
		#endregion
		#region Spells
		/// <summary>
		/// Spell indexes also run from 0 to 23 with no gaps, so each one equals some skill index.
		/// </summary>
		public const int SPELL_BACKFIRE = 0;
		public const int SPELL_BLAST = 1;
		public const int SPELL_CONTROL = 2;
		public const int SPELL_CURSE = 3;
		public const int SPELL_DEATH_DARTS = 4;
		public const int SPELL_DISSIPATE = 5;
		public const int SPELL_FIREBALL = 6;
		public const int SPELL_HAIL = 7;
		public const int SPELL_LIGHTNING = 8;
		public const int SPELL_PETRIFY = 9;
		public const int SPELL_POISON_CLOUD = 10;
		public const int SPELL_STORM_WIND = 11;

		public const int SPELL_AURA = 12;
		public const int SPELL_SHROUD_OF_LIGHT = 13;
		public const int SPELL_ENERGY_FIELD = 14;
		public const int SPELL_SHIELD = 15;

		public const int SPELL_REFRESH = 16;
		public const int SPELL_TELEPORT = 17;

		public const int SPELL_BLESS = 18;
		public const int SPELL_CURE = 19;
		public const int SPELL_HEAL = 20;
		public const int SPELL_RESIST = 21;
		public const int SPELL_RESUSCITATE = 22;
		public const int SPELL_TRUE_SEEING = 23;
		#endregion
		#region Global Flags
		/// <summary>
		/// From here on the flag constants are not in numeric order, and every value lies between 0
		/// and 255, so each fits in a byte. The groups follow the region names, not the numbers, so
		/// finding a free number means checking the whole set, the Unused region included.
		/// </summary>
		public const int BATCAVE = 130;
		public const int THIEFBOOTY = 138;
		public const int WIERDO = 139;
		public const int BROKEDOOR = 103;
		public const int FLAMEDOOR = 157;

		/// <summary>
		/// DEEPPORTALS is 0, the same value as SKILL_ATHLETICS and SPELL_BACKFIRE.
		/// </summary>
		public const int DEEPPORTALS = 0;
		public const int DRAKSPORT = 1;
		public const int FIRSTQUEST = 2;
		public const int LAVAQUEST = 128;
		public const int UPPERROPE = 3;
		public const int NPCGIFTONE = 4;
		public const int I_QUEST_RIGHT = 6;
		public const int I_QUEST_LEFT = 7;
		public const int GOTSCAR = 8;
		public const int ONE_AND_THREE_DONE = 9;
		public const int KILLEDAQUEUS = 10;
		public const int LEARNEDCHANT = 11;
		public const int LEARNEDRHYME = 12;
		public const int METJUBILAH = 13;
		public const int KILAM = 14;
		public const int SETDUCTSWITCH = 15;
		public const int DIDPATH = 16;
		public const int CROSSBRIDGE = 17;
		public const int MERCHANT = 131;
		public const int FNTN = 132;
		public const int RESIST = 133;
		public const int EFIELD = 134;
		public const int STORM = 189;
		public const int CURSED = 136;
		public const int SEETHEKNIGHT = 211;

		public const int QUADRANTA = 18;
		public const int QUADRANTB = 19;
		public const int QUADRANTC = 20;
		public const int QUADRANTD = 21;
		public const int ALLQUADS = 22;
		public const int TOTAL = 23;
		public const int ARENASTASHA = 24;
		public const int ARENASTASHB = 25;
		public const int ARENASTASHC = 26;
		public const int ARENASTASHD = 27;
		public const int ITEMTOTAL = 28;
		public const int CLERICBACK = 212;
		public const int WIZFOUNTAIN = 218;

		public const int HINTEDATDOOR = 29;
		public const int DIDFIREBALL = 30;
		public const int WHATWEAPON = 31;
		public const int FINISHEDGAME = 32;
		public const int DONEPROVING = 33;
		public const int DIDUPPERRIGHT = 34;
		public const int DIDMIDDLEUP = 35;
		public const int DIDMIDDLELOW = 36;
		public const int DIDLOWERRIGHT = 37;
		public const int LORDGNOG = 122;
		public const int WIZSPELL = 137;
		public const int ML_UNLOCKEDFRONTDOOR = 220;

		public const int DIDJOKEPAIR = 47;
		public const int SAVEDPARTY = 48;
		public const int GAVE_INFO = 121;
		public const int SNOWY = 61;
		public const int LABY_ONE_GOLD = 62;
		public const int SNICKER = 63;
		public const int WINDY = 64;
		public const int MISTY = 65;
		public const int SLATE_MAP = 66;
		public const int CHAOS_MAZE = 67;
		public const int HARMONY_MAZE = 68;
		public const int ARMORY_ITEM = 69;
		public const int TRIDENT = 70;
		public const int JACKET = 71;
		public const int SAW_TOOL_SHED = 227;
		public const int HERBAL = 72;
		public const int PARCHMENT_MAP = 73;
		public const int VAULT = 74;
		public const int CART_FOUR = 75;
		public const int CART_THREE = 76;
		public const int CART_TWO = 77;
		public const int CART_ONE = 78;
		public const int NSTAR = 79;
		public const int SPIRIT = 80;
		public const int DIDPATHWAY = 59;
		public const int PATHWAYDONE = 60;
		public const int REFRESHCLERIC = 215;
		public const int BLESSCLERIC = 213;
		public const int BLESSWIZ = 214;
		public const int ML_OBTAINED_SNAKE_CHARM = 222;
		public const int LEATHER_MAP = 81;
		public const int UNIVERSAL = 82;
		public const int TRACK = 83;
		public const int TNEPRES = 84;
		public const int SNAKESKIN_MAP = 85;
		public const int ROPE_FLAG = 86;
		public const int ML_REVEALED_BALLROOM_PATH = 221;
		public const int RUBY = 87;
		public const int TOKEN_ONE = 100;
		public const int TOKEN_TWO = 101;
		public const int TOKEN_THREE = 102;
		public const int WHICHPIECE = 111;
		public const int KILLEDPRAXIS = 123;
		public const int KILLEDEREBUS = 124;
		public const int SCALE = 88;
		public const int DRAGSTR = 144;
		public const int DRAGINI = 145;
		public const int DRAGAGI = 146;
		public const int DRAGDEF = 147;
		public const int INSTRUCTOR = 89;
		public const int ALCHEMY = 90;
		public const int ARMORY = 91;
		public const int GENERAL = 92;
		public const int MAGIC_SHOP = 93;
		public const int HOCUS_GOLD = 94;
		public const int HOCUS_SCROLL = 95;
		public const int HOCUS_SPELL = 96;
		public const int HOCUS_SKILL = 97;
		public const int HOCUS_MAZE = 98;
		public const int GRIMOIRE = 99;
		public const int HOCUS_DONE = 120;
		public const int GAVEUNITYRING = 148;
		public const int GETUNITYRING = 149;
		public const int EASTQUESTDONE = 150;
		public const int NPCKEYCLUE = 151;
		public const int NPCENDCHAT = 152;
		public const int OPENDOORB = 153;
		public const int OPENDOORC = 154;
		public const int OPENDOORD = 155;

		public const int KNOWSALL = 38;
		public const int LEARNEDDWARF = 39;
		public const int LEARNEDELF = 40;
		public const int LEARNEDGNOME = 41;
		public const int LEARNEDORC = 42;
		public const int LEARNEDTROLL = 43;
		public const int LEARNEDHALF = 44;
		public const int LEARNEDGREMLIN = 45;
		public const int LEARNEDHUMAN = 46;
		public const int SPELLINGWORD = 199;
		public const int SPELLEDBOTH = 200;
		public const int TOOKITEM = 201;
		public const int WHICHNPC = 202;

		#region Ulrons
		public const int KILLMONSTERG = 49;
		public const int CHAOSPUNISH = 50;
		public const int KILLMONSTERF = 51;
		public const int HARMONYPUNISH = 52;
		public const int UNITYRINGONE = 53;
		public const int UNITYRINGTHREE = 54;
		public const int UNITYRINGTWO = 55;
		public const int UNITYRINGDAMAGE = 56;
		public const int FIRST_DOOR_OPEN = 203;
		public const int SECOND_DOOR_OPEN = 204;
		public const int THIRD_DOOR_OPEN = 205;
		public const int DOOR_FLAG_B = 206;
		public const int DOOR_FLAG_C = 207;
		public const int DOOR_FLAG_D = 208;
		public const int ML_STARBURST_RING = 224;
		#endregion
		#region Draks
		public const int FTNONOFF = 158;
		public const int HEAVENFTNC = 159;
		public const int HEAVENFTND = 160;
		public const int HEAVENFTNE = 161;
		public const int HEAVENFTNONE = 162;
		public const int HEAVENFTNTWO = 163;
		public const int HEAVENFTNTHREE = 164;
		public const int HEAVENFTNFOUR = 165;
		public const int HEAVENFTNFIVE = 166;
		public const int HEAVENFTNSIX = 167;
		public const int THORZIL = 168;
		public const int SHADOWFALL = 169;
		public const int TB = 170;
		public const int TA = 171;
		public const int TC = 172;
		public const int TD = 173;
		public const int GUARD = 174;
		public const int DEMONIA = 175;
		public const int HELLBATTLE = 176;
		public const int HFURY = 177;
		public const int IFLAME = 178;
		public const int PANHEAL = 179;
		public const int PANSCROLL = 180;
		/// <summary>
		/// 181 is skipped between PANSCROLL and PANMANA and appears below as UNUSED181.
		/// </summary>
		public const int PANMANA = 182;
		public const int PANMONEY = 183;
		public const int PANLIFE = 184;
		public const int PANBUCKS = 185;
		#endregion
		#region Multiverses
		public const int SWITCHESSET = 112;
		public const int POOLNUMBER = 113;
		public const int DIDASTRAL = 114;
		public const int GOTASTRALITEM = 116;
		public const int GOTPHYSITEM = 117;
		public const int SPOKEWITHGRATOK = 119;
		public const int GUARDIAN = 126;
		public const int AMPHORAENCS = 127;
		public const int PHYSFNT = 193;
		public const int ML_GLIMPSE_CIRCINUS = 225;
		#endregion
		#region Eastern Quest
		public const int KILLEDCORPEUS = 140;
		public const int KILLEDASTELLIGUS = 141;
		public const int KILLEDJUVALAD = 142;
		public const int KILLEDMALOS = 143;
		public const int KILLEDPLUTHROS = 156;
		#endregion
		#region Unsorted
		public const int ITEMUSES = 196;
		public const int TALKED_TO_NPC1 = 197;
		public const int TALKED_TO_NPC2 = 198;
		#endregion
		#region Chorazin
		public const int CHOR_NPC_KILLED = 57;
		public const int CHOR_KNOWN = 58;
		public const int CHOR_NAOMI_MET = 107;
		public const int CHOR_BOOTY = 108;
		public const int CHOR_CONTROL_1 = 110;
		public const int FUN_BAR_COUNT = 210;
		#endregion
		#region Queens
		public const int TOTHEQUEEN = 194;
		public const int NICEBOOTY = 195;
		public const int GREATBOOTY = 209;
		public const int ML_DISSEMINATE_WALL = 226;
		#endregion

		public const int KILLEDQUEEN = 190;
		public const int WONTHISGAME = 191;
		public const int ONLYONCE = 192;
		public const int HALLOFDOOM = 216;

		public const int ML_CHOSEWEAPON = 219;
		public const int ENDGAMETELE = 223;
		public const int WINNER = 106;
		#region Unused
		/// <summary>
		/// Named placeholders for numbers the named flags skip, such as 186 to 188 between PANBUCKS
		/// (185) and STORM (189). The block from 228 to 255 lies above SAW_TOOL_SHED at 227, the
		/// highest named flag.
		/// </summary>
		public const int UNUSED005 = 5;
		public const int UNUSED104 = 104;
		public const int UNUSED105 = 105;
		public const int UNUSED109 = 109;
		public const int UNUSED115 = 115;
		public const int UNUSED118 = 118;
		public const int UNUSED125 = 125;
		public const int UNUSED135 = 135;
		public const int UNUSED181 = 181;
		public const int UNUSED186 = 186;
		public const int UNUSED187 = 187;
		public const int UNUSED188 = 188;

		public const int UNUSED217 = 217;
		public const int UNUSED228 = 228;
		public const int UNUSED229 = 229;
		public const int UNUSED230 = 230;
		public const int UNUSED231 = 231;
		public const int UNUSED232 = 232;
		public const int UNUSED233 = 233;
		public const int UNUSED234 = 234;
		public const int UNUSED235 = 235;
		public const int UNUSED236 = 236;
		public const int UNUSED237 = 237;
		public const int UNUSED238 = 238;
		public const int UNUSED239 = 239;
		public const int UNUSED240 = 240;
		public const int UNUSED241 = 241;
		public const int UNUSED242 = 242;
		public const int UNUSED243 = 243;
		public const int UNUSED244 = 244;
		public const int UNUSED245 = 245;
		public const int UNUSED246 = 246;
		public const int UNUSED247 = 247;
		public const int UNUSED248 = 248;
		public const int UNUSED249 = 249;
		public const int UNUSED250 = 250;
		public const int UNUSED251 = 251;
		public const int UNUSED252 = 252;
		public const int UNUSED253 = 253;
		public const int UNUSED254 = 254;
		public const int UNUSED255 = 255;
		#endregion
		#endregion
	}
}
