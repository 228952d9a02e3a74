/*
 * A message given as a localization index and the strings to put into its placeholders, so that it
 * can travel over the network or be handed around before it is turned into text. Localized.Get turns
 * it into a string; PacketReader.ReadLocalizedMessage reads one as the server writes it (the index as
 * a 7-bit int, the argument count as a 7-bit int, then each argument as an ASCII-prefixed string).
 */
namespace BELRIRA.Core.Network
{
	internal class LocalizedMessage
	{
		/// <summary>
		/// Index of the localized string.
		/// </summary>
		internal int Message { get; }

		/// <summary>
		/// Values for the string's placeholders, {0} first.
		/// </summary>
		internal string[] Args { get; }

		internal int ArgCount => Args.Length;

		internal LocalizedMessage(int message, params string[] args)
		{
			Message = message;
			Args = args ?? new string[0];
		}
	}
}
