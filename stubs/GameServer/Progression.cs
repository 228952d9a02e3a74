/*
 * The progression tables of a game as the client reads them from the resource folder
 * (KitCommunityRes/GAME/data/progression-initial.csv and progression-levels.csv, found from the
 * working folder up): a character's starting attributes by class and race, and the points each level
 * of its class brings. The stand-in builds a new character from them as the client's editor did.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELRIRA.Stubs
{
	internal static class Progression
	{
		private static readonly Dictionary<string, Dictionary<string, int>[]> _Tables = new Dictionary<string, Dictionary<string, int>[]>();

		/// <summary>
		/// The starting row of a race and class, as QuarizaAssetProvider.GetProgressionInitial picks it.
		/// </summary>
		internal static Dictionary<string, int> Initial(int gameID, int race, int charClass) => Row(gameID, "progression-initial.csv", charClass * 8 + race);

		/// <summary>
		/// The row of a class's level, as QuarizaAssetProvider.GetProgressionLevel picks it.
		/// </summary>
		internal static Dictionary<string, int> Level(int gameID, int charClass, int level) => Row(gameID, "progression-levels.csv", charClass * 26 + Math.Clamp(level, 0, 25));

		/// <summary>
		/// The row of a spell's level (0 the first) in spells.csv, as QuarizaSpellData reads twelve rows a spell.
		/// </summary>
		internal static Dictionary<string, int> Spell(int gameID, int spell, int level) => Row(gameID, "spells.csv", spell * 12 + level);

		private static Dictionary<string, int> Row(int gameID, string file, int index)
		{
			string path = Path.Combine(gameID == 2 ? "twinion" : "yserbius", "data", file);
			lock (_Tables)
			{
				if (!_Tables.TryGetValue(path, out Dictionary<string, int>[] rows))
				{
					_Tables[path] = rows = Read(path);
				}
				return index >= 0 && index < rows.Length ? rows[index] : new Dictionary<string, int>();
			}
		}

		private static Dictionary<string, int>[] Read(string path)
		{
			for (DirectoryInfo folder = new DirectoryInfo(Directory.GetCurrentDirectory()); folder != null; folder = folder.Parent)
			{
				string file = Path.Combine(folder.FullName, "KitCommunityRes", path);
				if (File.Exists(file))
				{
					string[] lines = File.ReadAllLines(file);
					string[] fields = lines[0].Split(',');
					var rows = new List<Dictionary<string, int>>();
					for (int i = 1; i < lines.Length; i++)
					{
						string[] cells = lines[i].Split(',');
						var row = new Dictionary<string, int>();
						for (int f = 0; f < fields.Length && f < cells.Length; f++)
						{
							row[fields[f]] = int.TryParse(cells[f], out int value) ? value : 0;
						}
						rows.Add(row);
					}
					return rows.ToArray();
				}
			}
			Console.WriteLine($"No KitCommunityRes/{path} above {Directory.GetCurrentDirectory()}: its values read as nothing.");
			return Array.Empty<Dictionary<string, int>>();
		}
	}
}
