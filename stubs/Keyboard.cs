// Stand-in for WPF's System.Windows.Input.Keyboard and Key (PresentationCore), which Mono lacks.
// It answers IsKeyDown from the key-down and key-up messages that pass through the Windows Forms
// message loop.
using System.Collections.Generic;
using System.Windows.Forms;

namespace System.Windows.Input
{
    public enum Key
    {
        PageUp = Keys.PageUp,
        PageDown = Keys.PageDown,
        Left = Keys.Left,
        Up = Keys.Up,
        Right = Keys.Right,
        Down = Keys.Down
    }

    public static class Keyboard
    {
        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;

        static HashSet<int> keysDown = new HashSet<int>();

        static Keyboard()
        {
            Application.AddMessageFilter(new KeyFilter());
        }

        public static bool IsKeyDown(Key key)
        {
            return keysDown.Contains((int)key);
        }

        class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_KEYDOWN)
                {
                    keysDown.Add((int)m.WParam);
                }
                else if (m.Msg == WM_KEYUP)
                {
                    keysDown.Remove((int)m.WParam);
                }
                return false;
            }
        }
    }
}
