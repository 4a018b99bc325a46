using System;
using System.Windows.Forms;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.Common.Hooks.Modules.Keyboard.Shortcut
{
    /// <summary>
    /// A hotkey written as modifiers and one key joined by '+', e.g. "Ctrl+Alt+O" (modifiers: Ctrl
    /// or Control, Alt, Shift; key: a letter, a digit or a System.Windows.Forms.Keys name such as
    /// F5). HotKeyPressed is raised when exactly that combination goes down, once per press.
    /// </summary>
    public class KeyboardHotKeyModule
    {
        private const int KeyCodeMask = 0xFFFF;

        /// <summary>
        /// Keys layout: key code | Shift | Control | Alt; 0 when the text cannot be parsed, which
        /// no key matches.
        /// </summary>
        private readonly int mKeyData;

        private bool mIsPressed;

        public KeyboardHotKeyModule(string hotkey)
        {
            mKeyData = Parse(hotkey);
            if (mKeyData == 0)
            {
                Logger.Warning("KeyboardHotKeyModule: hotkey {hotkey} not valid", hotkey);
            }
        }

        public event EventHandler HotKeyPressed;

        /// <summary>
        /// keyData: the key code with the modifiers held; isKeyDown: press (true) or release. Held
        /// keys repeat their press, so only the first press after a release counts.
        /// </summary>
        public void OnKey(int keyData, bool isKeyDown)
        {
            if (!isKeyDown)
            {
                if ((keyData & KeyCodeMask) == (mKeyData & KeyCodeMask))
                {
                    mIsPressed = false;
                }
                return;
            }

            if (mKeyData != 0 && keyData == mKeyData && !mIsPressed)
            {
                mIsPressed = true;
                HotKeyPressed?.Invoke(this, EventArgs.Empty);
            }
        }

        private static int Parse(string hotkey)
        {
            int modifiers = 0;
            int keyCode = 0;
            foreach (string part in hotkey.Split('+'))
            {
                string name = part.Trim();
                switch (name.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control": modifiers |= (int)Keys.Control; break;
                    case "alt": modifiers |= (int)Keys.Alt; break;
                    case "shift": modifiers |= (int)Keys.Shift; break;
                    default:
                        // A second key makes the text invalid.
                        if (keyCode != 0)
                        {
                            return 0;
                        }
                        keyCode = ParseKey(name);
                        if (keyCode == 0)
                        {
                            return 0;
                        }
                        break;
                }
            }
            return keyCode == 0 ? 0 : keyCode | modifiers;
        }

        private static int ParseKey(string name)
        {
            // Letters and digits have their upper-case character as virtual key code.
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]) && name[0] < 128)
            {
                return char.ToUpperInvariant(name[0]);
            }
            return ParseKeysName(name);
        }

        private static int ParseKeysName(string name)
        {
            return Enum.TryParse(name, true, out Keys key) && (key & Keys.Modifiers) == 0 ? (int)key : 0;
        }
    }
}
