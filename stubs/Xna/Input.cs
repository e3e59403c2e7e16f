// Stand-in for the XNA Framework: keyboard and mouse state of the game window.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    // Values are the Windows virtual key codes, as System.Windows.Forms.Keys has them.
    public enum Keys
    {
        Tab = 9,
        D1 = 49,
        D2 = 50,
        D3 = 51,
        F12 = 123,
        LeftShift = 160,
        RightShift = 161
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct KeyboardState
    {
        private readonly bool[] m_down;

        internal KeyboardState(bool[] down)
        {
            m_down = down;
        }
        public bool IsKeyDown(Keys key)
        {
            // In XNA a default KeyboardState reports every key up. Here its array is null, so
            // IsKeyDown throws.
            return m_down[(int)key];
        }
    }

    public static class Keyboard
    {
        private static readonly bool[] m_down = new bool[256];

        public static KeyboardState GetState()
        {
            return new KeyboardState((bool[])m_down.Clone());
        }
        // Windows Forms reports either shift key as ShiftKey; it counts as the left one.
        internal static void SetKey(System.Windows.Forms.Keys key, bool down)
        {
            if (key == System.Windows.Forms.Keys.ShiftKey) key = System.Windows.Forms.Keys.LShiftKey;
            int code = (int)(key & System.Windows.Forms.Keys.KeyCode);
            if (code < m_down.Length) m_down[code] = down;
        }
        internal static void ReleaseAll()
        {
            System.Array.Clear(m_down, 0, m_down.Length);
        }
    }

    /// <summary>
    /// XNA's MouseState also has the middle and extra buttons and ScrollWheelValue. This stub has
    /// none of them.
    /// </summary>
    public struct MouseState
    {
        public int X { get; }
        public int Y { get; }
        public ButtonState LeftButton { get; }
        public ButtonState RightButton { get; }

        internal MouseState(int x, int y, MouseButtons buttons)
        {
            X = x;
            Y = y;
            LeftButton = (buttons & MouseButtons.Left) != 0 ? ButtonState.Pressed : ButtonState.Released;
            RightButton = (buttons & MouseButtons.Right) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public static class Mouse
    {
        internal static Form m_window;

        public static MouseState GetState()
        {
            System.Drawing.Point p = m_window.PointToClient(Control.MousePosition);
            return new MouseState(p.X, p.Y, Control.MouseButtons);
        }
        public static void SetPosition(int x, int y)
        {
            Cursor.Position = m_window.PointToScreen(new System.Drawing.Point(x, y));
        }
    }
}
