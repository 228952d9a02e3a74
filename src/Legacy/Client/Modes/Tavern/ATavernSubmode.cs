/*
 * Base for tavern submodes: each keeps its owning tavern and must implement initialize, dispose
 * and per-frame update.
 */
namespace BELRIRA.Legacy.Client.Modes.Tavern
{
	internal abstract class ATavernSubmode
	{
		protected readonly ModeTavern Tavern;

		internal abstract void Initialize();
		internal abstract void Dispose();
		internal abstract void Update(double totalSeconds, double frameSeconds);

		internal ATavernSubmode(ModeTavern tavern)
		{
			Tavern = tavern;
		}
	}
}
