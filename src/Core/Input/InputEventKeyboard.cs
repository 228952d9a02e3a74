/*
 * Describes one keyboard event. It holds the event type, the key code, a localized key looked up
 * from that code through Keyboard.GetKeyFromScancodeEXT, and a character produced by
 * KeyCodeToChar, with the modifiers kept in InputEvent. The second constructor builds an event
 * from a parent event and turns numpad digit keys into top-row digit keys.
 */
namespace BELRIRA.Core.Input
{
    using Microsoft.Xna.Framework.Input;
    using Utilities;

    public class InputEventKeyboard : InputEvent
    {
        internal readonly Keys KeyCode;
        internal readonly Keys KeyCodeLocalized;
        internal readonly KeyboardEvent EventType;
        internal readonly char KeyChar;

        /// <summary>
        /// IsChar treats char.MinValue as meaning that the key produced no character.
        /// </summary>
        internal bool IsChar { get { return KeyChar != char.MinValue; } }

        internal InputEventKeyboard(KeyboardEvent eventType, Keys wParamVirtKeyCode, KeyModifiers modifiers = KeyModifiers.None)
            : base(modifiers)
        {
            EventType = eventType;
            KeyCode = wParamVirtKeyCode;
            KeyCodeLocalized = Keyboard.GetKeyFromScancodeEXT(KeyCode);
            // Runs last, so KeyCode and KeyCodeLocalized are already set when this instance is
            // passed in.
            KeyChar = KeyCodeToChar.Translate(this);
        }
        internal InputEventKeyboard(KeyboardEvent eventType, InputEventKeyboard parent)
            : base(parent)
        {
            EventType = eventType;
            // Only the key code is taken from the parent and remapped. The modifiers come through
            // the base constructor, and the event type is the one passed in.
            KeyCode = AttemptRemap(parent.KeyCode);
            KeyCodeLocalized = Keyboard.GetKeyFromScancodeEXT(KeyCode);
            KeyChar = KeyCodeToChar.Translate(this);
        }

        public override string ToString() { return string.Format("{0} {1}", EventType, KeyCode); }

        /// <summary>
        /// NumPad0 to NumPad9 map to D0 to D9, and every other key is returned unchanged.
        /// </summary>
        private static Keys AttemptRemap(Keys keyCode)
        {
            // Allow the numpad to be the actual numbers.
            switch (keyCode)
            {
                case Keys.NumPad0: return Keys.D0;
                case Keys.NumPad1: return Keys.D1;
                case Keys.NumPad2: return Keys.D2;
                case Keys.NumPad3: return Keys.D3;
                case Keys.NumPad4: return Keys.D4;
                case Keys.NumPad5: return Keys.D5;
                case Keys.NumPad6: return Keys.D6;
                case Keys.NumPad7: return Keys.D7;
                case Keys.NumPad8: return Keys.D8;
                case Keys.NumPad9: return Keys.D9;
            }

            return keyCode;
        }

        internal bool IsEqualTo(InputEventKeyboard b)
        {
            // Compares only key code, event type and modifiers. KeyChar, KeyCodeLocalized and the
            // handled flag play no part.
            return b.KeyCode == KeyCode && b.EventType == EventType && b.Modifiers == Modifiers;
        }
    }
}
