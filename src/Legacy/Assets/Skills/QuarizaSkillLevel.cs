using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
	/// <summary>
	/// Level data used by Yserbius, Fountain Valley School, Westwind Towers, probably Clouds of Xeen.
	/// </summary>
	public class QuarizaSkillLevel : ASkillLevel
	{
		public short ModValue4 { get; protected set; }

		internal QuarizaSkillLevel(byte useType, byte targetType, short modValue1, sbyte modValue2, sbyte modValue3, sbyte modValue4)
		{
			UseType = (ETypeOfUse)useType;
			TargetType = (ETypeOfTarget)targetType;

			ModValue1 = modValue1;
			ModValue2 = modValue2;
			ModValue3 = modValue3;
			ModValue4 = modValue4;
		}
	}
}
