/*
 * A group of monsters of one kind in a battle, as SmsgBattleState carries it: after the serial,
 * DeserializeBattleState reads the name for one and the name for several, how many are left, the
 * battle tile the group stands on, the health of the group as a percent of full, and the portrait
 * it is drawn with; the buffs follow, read by MobileBuffCollection. During the rounds the health
 * updates change the count (SetCount) and the percent. The group is dead when none are left.
 *
 * Battle state layout (after the int serial):
 *   ascii-prefix name single, ascii-prefix name plural, ushort count, byte tile, ushort health %,
 *   byte portrait type (EPortraitType): Picture → ushort icon, ushort picture;
 *   RogueGallery → ushort icon, byte gender, byte class, six ushort faces; anything else → none.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;

namespace BELRIRA.Legacy.Entities
{
    internal class GenericMonster : IMobile
    {
        private const int FullHealthPercent = 100;

        private string _NameSingle;
        private string _NamePlural;

        internal GenericMonster(Serial serial)
        {
            Serial = serial;
            Buffs = new MobileBuffCollection(this);
        }

        public Serial Serial { get; }

        public MobileBuffCollection Buffs { get; }

        public bool IsMonster => true;

        public int Count { get; private set; }

        internal int BattleTile { get; private set; }

        internal ushort BattleHealthAsPercent { get; set; }

        internal YsAppearanceData Appearance { get; private set; }

        /// <summary>The name for the group as it stands now, with the number when there are several.</summary>
        public string Name => NameWithSpecificCount(Count, IsPlural);

        public string NamePossessive => IsPlural ? Name + "'" : Name + "'s";

        public string Epithet => string.Empty;

        public bool IsPlural => Count > 1;

        public bool IsPluralWithAdditionalCount(int count) => Count + count > 1;

        public string NameWithSpecificCount(int count, bool showNumber)
        {
            string name = count == 1 ? _NameSingle : _NamePlural;
            return showNumber ? count + " " + name : name;
        }

        public string NameWithAdditionalCount(int count) => NameWithSpecificCount(Count + count, IsPluralWithAdditionalCount(count));

        /// <summary>The battle state gives the health only as a percent of full.</summary>
        public int HealthCurrent => BattleHealthAsPercent;

        public int HealthMax => FullHealthPercent;

        /// <summary>The battle state carries no mana for monsters.</summary>
        public int ManaCurrent => 0;

        public int ManaMax => 0;

        public bool IsAlive => !IsDead;

        public bool IsDead => Count <= 0;

        internal void SetCount(ushort count)
        {
            Count = count;
        }

        internal void DeserializeBattleState(PacketReader reader)
        {
            _NameSingle = reader.ReadAsciiPrefix();
            _NamePlural = reader.ReadAsciiPrefix();
            Count = reader.ReadUShort();
            BattleTile = reader.ReadByte();
            BattleHealthAsPercent = reader.ReadUShort();

            switch ((EPortraitType)reader.ReadByte())
            {
                case EPortraitType.Picture:
                    Appearance = new YsAppearanceData(reader.ReadUShort(), reader.ReadUShort());
                    break;
                case EPortraitType.RogueGallery:
                    Appearance = new YsAppearanceData(reader.ReadUShort(), reader.ReadByte(), reader.ReadByte(),
                        reader.ReadUShort(), reader.ReadUShort(), reader.ReadUShort(),
                        reader.ReadUShort(), reader.ReadUShort(), reader.ReadUShort());
                    break;
                default:
                    Appearance = null;
                    break;
            }
        }
    }
}
