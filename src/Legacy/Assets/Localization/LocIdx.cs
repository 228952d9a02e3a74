/*
 * Maps each piece of user-facing text to a fixed integer id, grouped by screen or feature under
 * comment headings. General ids run unbroken from 1 to 228. LocalizationError sits alone at 999,
 * whole-set entries occupy 9000 to 9016, battle ids take 10000 to 10006, and further guild and
 * chat ids take 10010 to 10042. Every value is distinct. Because the number is the key a caller
 * passes, renumbering an entry changes which text every user of that name gets. Add new entries at
 * the next free number of a block rather than reusing one.
 */
namespace BELRIRA.Legacy.Assets.Localization
{
    internal static class LocIdx
    {
        // main menu
        internal const int MedievaLands = 1;

        // main login window
        internal const int Disclaimer = 2;
        /// <summary>
        /// Account and Password (3, 4) complete the login-window run 2..4 that Disclaimer begins.
        /// </summary>
        internal const int Account = 3;
        internal const int Password = 4;

        // akin to sizeof(mm/dd/yyyy)
        internal const int Day = 5;
        internal const int Month = 6;
        internal const int Year = 7;
        /// <summary>
        /// Ids 8..10 cover the date-of-birth prompt and its errors. More of that flow lives at 71
        /// and 77..79, so check those too when changing the date-of-birth screen.
        /// </summary>
        internal const int Prompt_DateOfBirth = 8;
        internal const int Error_DateOfBirth = 9;
        internal const int Error_DateOfBirth_TooYoung = 10;

        /// <summary>
        /// Ids 11..16 are input errors for logging in and creating an account. Login rejections
        /// have their own run at 80..90.
        /// </summary>
        internal const int Error_Login_UserName = 11;
        internal const int Error_Login_Password = 12;
        internal const int Error_CreateAccount_UserName = 13;
        internal const int Error_CreateAccount_Password = 14;
        internal const int Error_CreateAccount_PasswordsMatch = 15;
        internal const int Error_Agreement_NotAgreed = 16;

        // MOTD
        internal const int WelcomeToML = 17;
        /// <summary>
        /// EnterAccountAndPW and HideAccountAndPW (18, 19) close the message-of-the-day block that
        /// WelcomeToML (17) opens.
        /// </summary>
        internal const int EnterAccountAndPW = 18;
        internal const int HideAccountAndPW = 19;

        // help menu
        internal const int HelpMenu_Summary = 20;
        /// <summary>
        /// Help-menu ids run 20..24. HelpMoveChatMode (24) is a single entry, while
        /// HelpMoveChatModes sits at 9015 in the whole-set range, and the two names differ only by
        /// a trailing s.
        /// </summary>
        internal const int HelpMenu_ComplainSummary = 21;
        internal const int HelpMenu_BugReportSummary = 22;
        internal const int HelpMenu_ComplainExplanation = 23;
        internal const int HelpMoveChatMode = 24;

        // character edit
        internal const int CharNameLength = 25;
        /// <summary>
        /// Character-edit validation messages run 25..29: name and epithet length, then race, class
        /// and alignment validity.
        /// </summary>
        internal const int CharEpithetLength = 26;
        internal const int CharRaceInvalid = 27;
        internal const int CharClassInvalid = 28;
        internal const int CharAlignInvalid = 29;

        // guild
        internal const int GuildMsg_NoGuild = 30;
        /// <summary>
        /// Guild ids here run 30..41. Most other guild messages live at 10010..10042, and
        /// GuildInvitation sits alone at 68.
        /// </summary>
        internal const int GuildMsg_NoGuildButRequestIsOpen = 31;
        internal const int GuildMsg_CancelRequestDescription = 32;
        internal const int GuildMsg_ReviewGuilds = 33;
        internal const int GuildMsg_InitialsRequirement = 34;
        internal const int GuildMsg_DescriptionRequirement = 35;
        internal const int GuildMsg_CreationSuccessful = 36;
        internal const int GuildMsg_CreationSuccessful_Pending = 37;
        internal const int GuildMsg_ErrUnknownMsg = 38;
        internal const int GuildMsg_Pending = 39;
        internal const int GuildMsg_CreateGuildDesc = 40;
        internal const int GuildMsg_OnlyGuildLeader = 41;

        // disconnect
        internal const int DisconnectServerLockdown = 42;
        /// <summary>
        /// Disconnect reasons run 42..44. DisconnectLockdown (215) is a different value from
        /// DisconnectServerLockdown (42), so the two are not interchangeable.
        /// </summary>
        internal const int DisconnectKicked = 43;
        internal const int DisconnectBanned = 44;

        // misc
        internal const int SpeedRunSPYes = 45;
        /// <summary>
        /// Speed-run ids 45..48 give a yes and a no text for each of SP and MP, followed by two
        /// description parts. The generic Yes and No follow at 51 and 52.
        /// </summary>
        internal const int SpeedRunSPNo = 46;
        internal const int SpeedRunMPYes = 47;
        internal const int SpeedRunMPNo = 48;
        internal const int SpeedRunDesc1 = 49;
        internal const int SpeedRunDesc2 = 50;
        internal const int Yes = 51;
        internal const int No = 52;
        internal const int Close = 53;

        /// <summary>
        /// Speed-run clock, title and DHMS time text occupy 54..56. SpeedRunTimeDate sits far off
        /// at 185.
        /// </summary>
        internal const int SpeedRunShowClock = 54;
        internal const int SpeedRunTitle = 55;
        internal const int SpeedRunTimeDHMS = 56;

        /// <summary>
        /// Email sign-up dialog ids run 57..64, including its Submit and Clear labels and the
        /// invalid-address error.
        /// </summary>
        internal const int EmailAskTitle = 57;
        internal const int EmailAskText = 58;
        internal const int EmailAskPrompt = 59;
        internal const int EmailSignUpNewsletter = 60;
        internal const int EmailSignUpBetaTesting = 61;
        internal const int Submit = 62;
        internal const int Clear = 63;
        internal const int EmailSignUpEmailNotValid = 64;

        // Date - "By Author on (there abouts: 'Yesterday', '4d ago', '2m', date-formated)"
        // primarily used for MOTD references, but left generic for future use
        internal const int By = 65;             // " by "      / " por "
        internal const int Updated = 66;        // "Updated"   / "Actualizado"
        internal const int ShortMonths = 67;
        internal const int GuildInvitation = 68;

        // Common Terms
        internal const int OK = 69;
        /// <summary>
        /// OK and Cancel (69, 70) are generic labels. Confirm and Back follow at 72 and 73.
        /// </summary>
        internal const int Cancel = 70;

        internal const int Prompt_DateOfBirthWhy = 71;
        internal const int Confirm = 72;
        internal const int Back = 73;
        /// <summary>
        /// ByAuthorOnDate (74) is its own id, separate from the By (65) and Updated (66) pieces.
        /// </summary>
        internal const int ByAuthorOnDate = 74;
        internal const int CreateNewAccount = 75;
        internal const int MustScrollToBottom = 76;

        internal const int EnterValidYear = 77;
        internal const int EnterValidMonth = 78;
        internal const int EnterValidDay = 79;

        /// <summary>
        /// Login failure reasons run 80..90, one id per distinct rejection, from a locked account
        /// to a document error.
        /// </summary>
        internal const int LoginErrLocked = 80;
        internal const int LoginErrVersion = 81;
        internal const int LoginErrCantConnect = 82;
        internal const int LoginErrNotAccepting = 83;
        internal const int LoginErrNameTaken = 84;
        internal const int LoginErrBadCredentials = 85;
        internal const int LoginErrInUse = 86;
        internal const int LoginErrBlocked = 87;
        internal const int LoginErrProtocol = 88;
        internal const int LoginErrMaxAccounts = 89;
        internal const int LoginErrDocument = 90;

        /// <summary>
        /// Account-window ids run 91..100: email add and change labels, then the title, waiting
        /// text and account detail rows.
        /// </summary>
        internal const int AccountAddEmail = 91;
        internal const int AccountAddEmailBtn = 92;
        internal const int AccountChangeEmail = 93;

        internal const int AccountTitle = 94;
        internal const int AccountWaiting = 95;
        internal const int AccountEmailOptions = 96;
        internal const int AccountName = 97;
        internal const int AccountPlayedTime = 98;
        internal const int AccountAccessLevel = 99;

        internal const int AccountEmailInfo = 100;

        // mostly item stuff
        internal const int DragOutOfQuariza = 101;
        /// <summary>
        /// Item-handling refusals run 101..109: dragging, equipment changes while dead, container
        /// access, four equip failures and two use failures.
        /// </summary>
        internal const int DeadCantChangeEquipment = 102;
        internal const int CantAccessContainer = 103;

        internal const int CantEquipItemGeneric = 104;
        internal const int CantEquipWrongGuild = 105;
        internal const int CantEquipLevelReq = 106;
        internal const int CantEquipWrongSlot = 107;

        internal const int CantUseDead = 108;
        internal const int CantUseNonSpecific = 109;

        // mostly item tooltips
        internal const int ToolTipCantUseWrongGuild = 110;
        /// <summary>
        /// Tooltip ids 110..154 come in runs: item flags 110..115, slot kinds 116..121, effects and
        /// charges 122..131, damage and armor 132..142, and attribute bonuses 143..154.
        /// </summary>
        internal const int ToolTipCantTrade = 111;
        internal const int ToolTipLevelReq = 112;
        internal const int ToolTipMagic = 113;
        internal const int ToolTipSet = 114;
        internal const int ToolTipUnique = 115;

        internal const int ToolTipHelm = 116;
        internal const int ToolTipArmor = 117;
        internal const int ToolTipWeapon = 118;
        internal const int ToolTipShield = 119;
        internal const int ToolTipTrinket = 120;
        internal const int ToolTipPoison = 121;

        internal const int ToolTipIncapacitate = 122;
        internal const int ToolTipPetrify = 123;
        internal const int ToolTipBackfire = 124;
        internal const int ToolTipControl = 125;
        internal const int ToolTipResists = 126;
        internal const int ToolTipInCombat = 127;
        internal const int ToolTipCharge = 128;
        /// <summary>
        /// ToolTipCharge and ToolTipCharges (128, 129) are separate singular and plural labels.
        /// </summary>
        internal const int ToolTipCharges = 129;
        internal const int ToolTipMaxStack = 130;
        internal const int ToolTipUseLvlSkill = 131;

        internal const int ToolTipPhysicalDmg = 132;
        internal const int ToolTipPhysDmgMin = 133;
        internal const int ToolTipPhysDmgMax = 134;
        internal const int ToolTipPhysDmgBeasts = 135;
        internal const int ToolTipPhysDmgUndead = 136;
        internal const int ToolTipSpellPower = 137;
        internal const int ToolTipHealingPower = 138;
        internal const int ToolTipPhysicalArmor = 139;
        internal const int ToolTipPhysicalResist = 140;
        internal const int ToolTipMagicalArmor = 141;
        internal const int ToolTipMagicalResist = 142;

        internal const int ToolTipStrength = 143;
        internal const int ToolTipDefense = 144;
        internal const int ToolTipAgility = 145;
        internal const int ToolTipInitiative = 146;
        internal const int ToolTipDexterity = 147;
        internal const int ToolTipHealthMax = 148;
        internal const int ToolTipHealthRegen = 149;
        internal const int ToolTipManaMax = 150;
        internal const int ToolTipManaRegen = 151;
        internal const int ToolTipManaPerKill = 152;
        internal const int ToolTipThreat = 153;
        internal const int ToolTipMagicFind = 154;

        /// <summary>
        /// Button labels run 155..161 for viewing others and for party actions: party, leave party,
        /// manage, leave, kick and lead.
        /// </summary>
        internal const int BtnViewOthers = 155;
        internal const int BtnParty = 156;
        internal const int BtnLeaveParty = 157;
        internal const int BtnManageParty = 158;
        internal const int BtnLeave = 159;
        internal const int BtnKick = 160;
        internal const int BtnLead = 161;

        /// <summary>
        /// Menu entries 162..165 cover the manual, options, logging out and keyboard shortcuts.
        /// </summary>
        internal const int GameManual = 162;
        internal const int Options = 163;
        internal const int LogOut = 164;
        internal const int KeyboardShortcuts = 165;

        internal const int MoveChatMode = 166;
        /// <summary>
        /// The move/chat mode picker spans 166..170. The mode help text itself lives at 24 and
        /// 9015.
        /// </summary>
        internal const int SelectAMoveChatMode = 167;
        internal const int WasdModal = 168;
        internal const int ArrowsNonModal = 169;
        internal const int BackWithArrow = 170;

        /// <summary>
        /// Options text runs 171..176: a New or Old soundtrack choice, two volume labels and the
        /// windowed scale.
        /// </summary>
        internal const int Soundtrack = 171;
        internal const int New = 172;
        internal const int Old = 173;

        internal const int MusicVolume = 174;
        internal const int EffectsVolume = 175;
        internal const int WindowedScale = 176;

        internal const int ShowAll = 177;
        /// <summary>
        /// Achievement-window ids run 177..188, including account and character played time in DHMS
        /// form at 181 and 182.
        /// </summary>
        internal const int AccountAchievements = 178;
        internal const int CharacterAchievements = 179;
        internal const int CharacterOnly = 180;

        internal const int AccountPlayedTimeDHMS = 181;
        internal const int CharacterPlayedTimeDHMS = 182;

        internal const int UnlockedDate = 183;
        internal const int UnlockedDistantPast = 184;
        internal const int SpeedRunTimeDate = 185;
        internal const int AccountWide = 186;
        internal const int Complete = 187;
        internal const int Character = 188;

        /// <summary>
        /// Relative-time labels come as short forms 189..192 and long forms 193..195. Only the
        /// short set has a distant-past entry.
        /// </summary>
        internal const int TimeDistantPastShort = 189;
        internal const int TimeDaysShort = 190;
        internal const int TimeHoursShort = 191;
        internal const int TimeMinutesShort = 192;

        internal const int TimeDays = 193;
        internal const int TimeHours = 194;
        internal const int TimeMinutes = 195;

        // chat names (formerly bookmark names)
        internal const int ChatNameChat = 196;
        /// <summary>
        /// One id per chat channel name, 196..199.
        /// </summary>
        internal const int ChatNameGlobal = 197;
        internal const int ChatNameGuild = 198;
        internal const int ChatNameDungeon = 199;

        // choose your own adventure
        internal const int SelectGame = 200;
        /// <summary>
        /// The game-selection screen spans 200..205, with each choice as a name and description
        /// pair. The dev kit choice comes later, at 212..213.
        /// </summary>
        internal const int SelectYs = 201;
        internal const int SelectYsDesc = 202;
        internal const int SelectTw = 203;
        internal const int SelectTwDesc = 204;
        internal const int IntoTheQuariza = 205;

        /// <summary>
        /// Ids 206..211 are assorted single words and prompts with no shared screen.
        /// </summary>
        internal const int NoData = 206;

        internal const int Now = 207;
        internal const int Someone = 208;
        internal const int Next = 209;
        internal const int CountAppendMana = 210;

        internal const int PressEnterToChat = 211;

        internal const int SelectDevKit = 212;
        internal const int SelectDevKitDesc = 213;

        internal const int SavePassword = 214;
        internal const int DisconnectLockdown = 215;

        /// <summary>
        /// Item tooltips (game-mode short names 216..220 for the protection flags, 221..224) and
        /// the achievement window (225..228) end the 1..228 run, so the next general id is 229.
        /// </summary>
        internal const int GameModeStandardShort = 216;
        internal const int GameModeElitistShort = 217;
        internal const int GameModeHardcoreShort = 218;
        internal const int GameModeBrutalShort = 219;
        internal const int GameModeSurvivalShort = 220;
        internal const int ToolTipFlagsAllows = 221;
        internal const int ToolTipFlagsMode = 222;
        internal const int ToolTipWeapon2H = 223;
        internal const int ToolTipConsumable = 224;
        internal const int Completed = 225;
        internal const int FlagUnlocked = 226;
        internal const int UnlockedPlayedTimeDHMS = 227;
        internal const int UnknownProgress = 228;

        /// <summary>
        /// 999 stands alone outside every block.
        /// </summary>
        internal const int LocalizationError = 999;
        /// <summary>
        /// Ids 9000..9016 are named for whole collections (map names, descriptions, help pages, a
        /// CSV) rather than single phrases.
        /// </summary>
        internal const int YsMapNames = 9000;
        internal const int TwMapNames = 9001;
        internal const int RaceDescriptions = 9002;
        internal const int GuildDescriptions = 9003;
        internal const int AlignmentDescriptions = 9004;
        internal const int AttrDescriptions = 9005;
        internal const int AppearanceStringsMale = 9006;
        internal const int AppearanceStringsFemale = 9007;
        internal const int SpellDescriptions = 9008;
        internal const int SkillDescriptions = 9009;
        internal const int HelpStreet = 9010;
        internal const int HelpTavern = 9011;
        internal const int HelpDungeon = 9012;
        internal const int HelpKeyboardShortcutsModal = 9013;
        internal const int HelpKeyboardShortcutsNonModal = 9014;
        internal const int HelpMoveChatModes = 9015;
        internal const int AchievementsCsv = 9016;

        // battle stuff
        public const int BattleEnds = 10000;
        /// <summary>
        /// The battle ids 10000..10006 are declared public, but the internal enclosing class still
        /// limits them to this assembly.
        /// </summary>
        public const int BattleLostConnection = 10001;
        public const int BattleLostConnectionKick = 10002;
        public const int BattleNoAction = 10003;
        public const int BattleNoActionWarn = 10004;
        public const int BattleNoAck = 10005;
        public const int BattleFleeNotPartyLeader = 10006;

        // uncategorized
        internal const int GuildCreateLevelReq = 10010;
        /// <summary>
        /// These ids continue after an unused gap at 10007..10009. They are mostly guild results,
        /// plus CantReplyWithNoWhisper at 10018.
        /// </summary>
        internal const int GuildCantCreateWithThisTypeOfPlayer = 10011;
        internal const int GuildNameLength = 10012;
        internal const int GuildAbbrLength = 10013;
        internal const int GuildDescLength = 10014;
        internal const int GuildMesgLength = 10015;
        internal const int GuildLeadPrmsns = 10016;
        internal const int GuildTitlLength = 10017;
        internal const int CantReplyWithNoWhisper = 10018;
        internal const int GuildCantCreateAnother = 10019;
        /// <summary>
        /// GuildNameTaken (10020) and GuildInitsTaken (10021) keep name and initials conflicts
        /// apart.
        /// </summary>
        internal const int GuildNameTaken = 10020;
        internal const int GuildInitsTaken = 10021;
        internal const int GuildDontHaveOne = 10022;
        internal const int GuildNotAllowed = 10023;
        internal const int GuildErrorReceiving = 10024;
        internal const int GuildErrorCantAccept = 10025;
        internal const int GuildCantUpdate = 10026;
        internal const int GuildCantUseCommand = 10027;
        /// <summary>
        /// Promotion, rank and kick refusals run 10028..10034, with separate ids for YouWereKicked
        /// (10033) and TheyWereKicked (10034).
        /// </summary>
        internal const int GuildCantPromote = 10028;
        internal const int GuildAlreadyLowestRank = 10029;
        internal const int GuildNotInYourGuild = 10030;
        internal const int GuildCantPromoteRankHigher = 10031;
        internal const int GuildCantKick = 10032;
        internal const int GuildYouWereKicked = 10033;
        internal const int GuildTheyWereKicked = 10034;
        internal const int GuildCantManageGuildInformation = 10035;
        internal const int GuildCantJoinAnother = 10036;
        internal const int GuildCantJoinThatOne = 10037;
        internal const int GuildCantApproveReqs = 10038;
        internal const int GuildRequestCancelled = 10039;
        internal const int GuildReqApproved = 10040;
        internal const int GuildReqDenied = 10041;
        /// <summary>
        /// GuildLeaveAreYouSure (10042) is the highest id, so a new entry here would take 10043.
        /// </summary>
        internal const int GuildLeaveAreYouSure = 10042;

    }
}
