using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
	public abstract class ASkillLevel
	{
		internal ETypeOfUse UseType { get; set; }
		public ETypeOfTarget TargetType { get; protected set; }

		// Structure of other values is different per spell/technique.
		public short ModValue1 { get; protected set; }
		public short ModValue2 { get; protected set; }
		public short ModValue3 { get; protected set; }
	}
}
