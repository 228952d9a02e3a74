/*
 * Tracks account features as bits in two ints: an enabled mask and a blocked mask. A feature reads
 * as present only when its enabled bit is set and its blocked bit is clear. The boolean
 * properties, game counters and first-game lookup all go through that single check. Setters and
 * Add/Remove touch only the enabled mask, and Block/Unblock touch only the blocked mask. The
 * access level is stored beside the masks without affecting them.
 */
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy
{
    public class LegacyFeatures
    {
        public const int FeatureYserbius = 0x01;
        public const int FeatureTwinion = 0x02;
        public const int FeatureCawdor = 0x04;
        public const int FeatureTesting= 0x08;
        public const int FeatureBulletinBoardView = 0x10;
        public const int FeatureGuilds = 0x20;
        public const int FeatureGlobalChatPost = 0x40;

        /// <summary>
        /// _Features holds the enabled bits and _Blocked holds bits that override them. A bit can
        /// be set in both masks, in which case it counts as absent.
        /// </summary>
        private int _Features;
        private int _Blocked;

        public bool HasYserbius { get { return CheckFeatureBit(FeatureYserbius); } set { SetFeatureBit(FeatureYserbius, value); } }
        public bool HasTwinion { get { return CheckFeatureBit(FeatureTwinion); } set { SetFeatureBit(FeatureTwinion, value); } }
        public bool HasCawdor { get { return CheckFeatureBit(FeatureCawdor); } set { SetFeatureBit(FeatureCawdor, value); } }
        public bool HasTestingCharacters { get { return CheckFeatureBit(FeatureTesting); } set { SetFeatureBit(FeatureTesting, value); } }
        public bool HasBulletinBoardsView { get { return CheckFeatureBit(FeatureBulletinBoardView); } set { SetFeatureBit(FeatureBulletinBoardView, value); } }
        public bool HasGuilds { get { return CheckFeatureBit(FeatureGuilds); } set { SetFeatureBit(FeatureGuilds, value); } }
        public bool HasGlobalChat { get { return CheckFeatureBit(FeatureGlobalChatPost); } set { SetFeatureBit(FeatureGlobalChatPost, value); } }


        internal EAccessLevel AccessLevel { get; private set; }

        /// <summary>
        /// Counts only the three game bits, after blocking applies. For example, enabled 0x03 with
        /// blocked 0x02 gives 1.
        /// </summary>
        public int EnabledGamesCount { get { return (HasYserbius ? 1 : 0) + (HasTwinion ? 1 : 0) + (HasCawdor ? 1 : 0); } }

        /// <summary>
        /// Checks in the fixed order Yserbius, Twinion, Cawdor and returns that feature's bit
        /// value, not a count or an index. With only Twinion and Cawdor present it returns 0x02,
        /// and with no games it returns 0.
        /// </summary>
        public int GetFirstGameEnabledGameID
        {
            get
            {
                if (HasYserbius) return FeatureYserbius;
                if (HasTwinion) return FeatureTwinion;
                if (HasCawdor) return FeatureCawdor;

                return 0;
            }
        }

        public int EnabledValue { get { return _Features; } }
        public int BlockedValue { get { return _Blocked; } }

        public LegacyFeatures(int enabled)
        {
            _Features = enabled;
        }

        public void Serialize(IWriter writer)
        {
            writer.Write7BitInt(_Features);
        }

        public void AddFeatures(int value)
        {
            _Features |= value;
        }

        public void RemoveFeatures(int value)
        {
            _Features &= ~value;
        }

        public void BlockFeatures(int value)
        {
            _Blocked |= value;
        }

        public void UnblockFeatures(int value)
        {
            _Blocked &= ~value;
        }

        private bool CheckFeatureBit(int featureBit)
        {
            // Needs the bit present in _Features and absent in _Blocked. For example, _Features
            // 0x31 with _Blocked 0x20 makes guilds read false while Yserbius and bulletin board
            // view stay true.
            return (featureBit & _Features) != 0 && (featureBit & _Blocked) == 0;
        }

        /// <summary>
        /// Changes _Features only, so setting a blocked feature to true still leaves its property
        /// reading false until it is unblocked.
        /// </summary>
        private void SetFeatureBit(int featureBit, bool value)
        {
            if (value) _Features |= featureBit; else _Features &= ~featureBit;
        }

        /// <summary>
        /// Replaces any previous level; despite the name, levels are not combined.
        /// </summary>
        internal void AddAccessLevel(EAccessLevel accessLevel)
        {
            AccessLevel = accessLevel;
        }
    }
}
