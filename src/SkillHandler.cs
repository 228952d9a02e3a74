namespace BELRIRA
{
	// Use skill func to be used by the various types of skill types
	internal delegate void SkillHandler(int skillID, bool isSpell, bool isHelp);
}
