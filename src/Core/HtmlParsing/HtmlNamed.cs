/*
 * Lists named character entities, each spelled in full from the ampersand to the semicolon and
 * paired with one replacement character.
 */
namespace BELRIRA.Core.HtmlParsing
{
    internal static class HtmlNamed
    {
        public struct NamedCharacter
        {
            public string Name;
            public char Char;

            /// <summary>
            /// Length and the indexer expose the entity name so it can be compared character by
            /// character against input text.
            /// </summary>
            public int Length
            {
                get
                {
                    return Name.Length;
                }
            }

            public char this[int index]
            {
                get
                {
                    return Name[index];
                }
            }

            public NamedCharacter(string name, char ch)
            {
                Name = name;
                Char = ch;
            }
        }

        public static readonly NamedCharacter[] Characters = new NamedCharacter[]
        {
            new NamedCharacter("&nbsp;", (char)0x20),
            new NamedCharacter("&lt;", '<'),
            new NamedCharacter("&gt;", '>'),
            new NamedCharacter("&amp;", '&'),
            new NamedCharacter("&quot;", '"'),
            new NamedCharacter("&apos;", '\''),
            new NamedCharacter("&grave;", '`'),
        };
    }
}
