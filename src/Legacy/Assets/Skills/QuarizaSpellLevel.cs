using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
	/// <summary>
	/// Level data used by Yserbius, Fountain Valley School, Westwind Towers.
	/// In addition to the shared members in ASkillLevel, this includes Mana pts to cast.
	/// </summary>
	public class QuarizaSpellLevel : ASkillLevel
	{
		public short ManaCost { get; protected set; }

		internal QuarizaSpellLevel(short manaPts, byte useType, byte targetType, short modValue1, sbyte modValue2, sbyte modValue3)
		{
			UseType = (ETypeOfUse)useType;
			TargetType = (ETypeOfTarget)targetType;

			ModValue1 = modValue1;
			ModValue2 = modValue2;
			ModValue3 = modValue3;

			ManaCost = manaPts;
		}
	}
}
