/*
 * Declares an empty public class that has only a parameterless constructor.
 */
namespace BELRIRA.Legacy.Client.Modes.Tavern
{
    public class SubmodeMailOffice
    {
        public SubmodeMailOffice()
        {
        }
    }
}
