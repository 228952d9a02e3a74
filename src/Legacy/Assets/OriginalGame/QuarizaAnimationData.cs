namespace BELRIRA.Legacy.Assets.OriginalGame
{
	public class QuarizaAnimationData
	{
		internal readonly ushort Start;
		internal readonly short X;
		internal readonly short Y;
		internal readonly ushort[] Anim;

		internal readonly string PathPrefix;

		internal QuarizaAnimationData(string path, ushort[] data)
		{
			PathPrefix = path;
			Start = data[0];
			X = (short)data[1];
			Y = (short)data[2];
			Anim = new ushort[data.Length - 3];
			for (int i = 0; i < Anim.Length; ++i)
				Anim[i] = data[i + 3];
		}

		internal QuarizaAnimationData(string path, ushort first, short xOffset, short yOffset, ushort[] frames)
		{
			PathPrefix = path;
			Start = first;
			X = xOffset;
			Y = yOffset;
			Anim = new ushort[frames.Length];
			for (int i = 0; i < Anim.Length; ++i)
				Anim[i] = frames[i];
		}

		// These were encoded into the game lookup tables, easiest to just define it here instead.

		internal static readonly QuarizaAnimationData CombatBloodSpatter = new QuarizaAnimationData(
			"Textures\\Ui\\effect-blood", //Path
			0, //Start
			-16, -13, //X, Y
			new ushort[] { 0, 0 }); // Anim

		internal static readonly QuarizaAnimationData CombatMagicDefense = new QuarizaAnimationData(
			"Textures\\Ui\\effect-magic2", // Path
			0, // Start
			-16, -11, // X, Y
			new ushort[] { 0, 1, 2, 3, 4, 5 }); // Anim

		internal static readonly QuarizaAnimationData CombatMagicAttack = new QuarizaAnimationData(
			"Textures\\Ui\\effect-magic1", // Path
			0, // Start
			-16, -12, // X, Y
			new ushort[] { 0, 1, 2, 3, 2, 1, 0 }); // Anim
	}
}
