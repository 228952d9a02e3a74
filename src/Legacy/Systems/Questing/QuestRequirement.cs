/*
 * Base for quest requirements: by default a requirement is visible, never complete, and shows a
 * placeholder progress string key.
 */
namespace BELRIRA.Legacy.Systems.Questing
{
    internal abstract class QuestRequirement
    {
        internal virtual bool IsVisible { get { return true; } }
        internal virtual bool IsComplete { get { return false; } }
        /// <summary>
        /// Name for the icon requirement
        /// </summary>
        internal virtual string ProgressString { get { return "QuestReq.NoProgressString"; } }

    }
}
