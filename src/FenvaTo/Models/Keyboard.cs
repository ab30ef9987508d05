using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenvaTo.Models
{
    /// <summary>
    /// The Win32 input records that SendInput takes, the keys of a standard keyboard by virtual key
    /// and by scan code, and the tables that App fills at start to name them.
    /// </summary>
    public static class Keyboard
    {
        public enum INPUT_TYPE : uint
        {
            INPUT_MOUSE = 0,
            INPUT_KEYBOARD = 1,
        }

        [Flags]
        public enum KEYEVENTF : uint
        {
            KEYUP = 0x0002,
            SCANCODE = 0x0008,
        }

        [Flags]
        public enum MOUSEEVENTF : uint
        {
            MOVE = 0x0001,
            LEFTDOWN = 0x0002,
            LEFTUP = 0x0004,
            RIGHTDOWN = 0x0008,
            RIGHTUP = 0x0010,
            MIDDLEDOWN = 0x0020,
            MIDDLEUP = 0x0040,
            XDOWN = 0x0080,
            XUP = 0x0100,
            WHEEL = 0x0800,
            ABSOLUTE = 0x8000,
        }

        public enum MouseEventDataXButtons : uint
        {
            XBUTTON1 = 0x0001,
            XBUTTON2 = 0x0002,
        }

        /// <summary>
        /// Win32 virtual-key codes of the 104 keys; Enter and the keypad's Enter share RETURN.
        /// </summary>
        public enum VirtualKeyShort : short
        {
            BACK = 0x08, TAB = 0x09, RETURN = 0x0D,
            SHIFT = 0x10, CONTROL = 0x11, MENU = 0x12, PAUSE = 0x13, CAPITAL = 0x14,
            ESCAPE = 0x1B, SPACE = 0x20,
            PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24,
            LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28,
            SNAPSHOT = 0x2C, INSERT = 0x2D, DELETE = 0x2E,
            KEY_0 = 0x30, KEY_1, KEY_2, KEY_3, KEY_4, KEY_5, KEY_6, KEY_7, KEY_8, KEY_9,
            KEY_A = 0x41, KEY_B, KEY_C, KEY_D, KEY_E, KEY_F, KEY_G, KEY_H, KEY_I, KEY_J, KEY_K, KEY_L, KEY_M,
            KEY_N, KEY_O, KEY_P, KEY_Q, KEY_R, KEY_S, KEY_T, KEY_U, KEY_V, KEY_W, KEY_X, KEY_Y, KEY_Z,
            LWIN = 0x5B, RWIN = 0x5C, APPS = 0x5D,
            NUMPAD0 = 0x60, NUMPAD1, NUMPAD2, NUMPAD3, NUMPAD4, NUMPAD5, NUMPAD6, NUMPAD7, NUMPAD8, NUMPAD9,
            MULTIPLY = 0x6A, ADD = 0x6B, SUBTRACT = 0x6D, DECIMAL = 0x6E, DIVIDE = 0x6F,
            F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
            NUMLOCK = 0x90, SCROLL = 0x91,
            LSHIFT = 0xA0, RSHIFT = 0xA1, LCONTROL = 0xA2, RCONTROL = 0xA3, LMENU = 0xA4, RMENU = 0xA5,
            OEM_1 = 0xBA, OEM_PLUS = 0xBB, OEM_COMMA = 0xBC, OEM_MINUS = 0xBD, OEM_PERIOD = 0xBE, OEM_2 = 0xBF,
            OEM_3 = 0xC0, OEM_4 = 0xDB, OEM_5 = 0xDC, OEM_6 = 0xDD, OEM_7 = 0xDE,
        }

        /// <summary>
        /// Set-1 scan codes under the same names as VirtualKeyShort. Keys that differ only by the
        /// extended prefix (right modifiers, the navigation block, the arrows) share their code.
        /// </summary>
        public enum ScanCodeShort : short
        {
            LBUTTON = 0,
            ESCAPE = 0x01, ESC = ESCAPE,
            KEY_1 = 0x02, KEY_2, KEY_3, KEY_4, KEY_5, KEY_6, KEY_7, KEY_8, KEY_9, KEY_0,
            OEM_MINUS = 0x0C, OEM_PLUS = 0x0D, BACK = 0x0E, TAB = 0x0F,
            KEY_Q = 0x10, KEY_W, KEY_E, KEY_R, KEY_T, KEY_Y, KEY_U, KEY_I, KEY_O, KEY_P,
            OEM_4 = 0x1A, OEM_6 = 0x1B, RETURN = 0x1C, Enter = RETURN,
            CONTROL = 0x1D, VK_CONTROL = CONTROL, LCONTROL = CONTROL, RCONTROL = CONTROL,
            KEY_A = 0x1E, KEY_S, KEY_D, KEY_F, KEY_G, KEY_H, KEY_J, KEY_K, KEY_L,
            OEM_1 = 0x27, OEM_7 = 0x28, OEM_3 = 0x29,
            SHIFT = 0x2A, LSHIFT = SHIFT, OEM_5 = 0x2B,
            KEY_Z = 0x2C, KEY_X, KEY_C, KEY_V, KEY_B, KEY_N, KEY_M,
            OEM_COMMA = 0x33, OEM_PERIOD = 0x34, OEM_2 = 0x35, DIVIDE = OEM_2, RSHIFT = 0x36,
            MULTIPLY = 0x37, SNAPSHOT = MULTIPLY,
            MENU = 0x38, LMENU = MENU, RMENU = MENU,
            SPACE = 0x39, CAPITAL = 0x3A,
            F1 = 0x3B, F2, F3, F4, F5, F6, F7, F8, F9, F10,
            NUMLOCK = 0x45, PAUSE = NUMLOCK, SCROLL = 0x46,
            NUMPAD7 = 0x47, HOME = NUMPAD7, NUMPAD8 = 0x48, UP = NUMPAD8, NUMPAD9 = 0x49, PRIOR = NUMPAD9,
            SUBTRACT = 0x4A, NUMPAD4 = 0x4B, LEFT = NUMPAD4, NUMPAD5 = 0x4C, NUMPAD6 = 0x4D, RIGHT = NUMPAD6,
            ADD = 0x4E, NUMPAD1 = 0x4F, END = NUMPAD1, NUMPAD2 = 0x50, DOWN = NUMPAD2, NUMPAD3 = 0x51, NEXT = NUMPAD3,
            NUMPAD0 = 0x52, INSERT = NUMPAD0, DECIMAL = 0x53, DELETE = DECIMAL,
            F11 = 0x57, F12 = 0x58,
            LWIN = 0x5B, RWIN = 0x5C, APPS = 0x5D,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public VirtualKeyShort wVk;
            public ScanCodeShort wScan;
            public KEYEVENTF dwFlags;
            public int time;
            public UIntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public MouseEventDataXButtons mouseData;
            public MOUSEEVENTF dwFlags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct InputUnion
        {
            [FieldOffset(0)]
            public MOUSEINPUT mi;
            [FieldOffset(0)]
            public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            public uint type;
            public InputUnion U;
        }

        /// <summary>
        /// Every key that is named alike in both enums, so each key's name is its member name.
        /// </summary>
        public static readonly List<Tuple<VirtualKeyShort, ScanCodeShort, string>> vktoscanlist =
            Enum.GetNames(typeof(VirtualKeyShort))
                .Select(name => Tuple.Create(
                    (VirtualKeyShort)Enum.Parse(typeof(VirtualKeyShort), name),
                    (ScanCodeShort)Enum.Parse(typeof(ScanCodeShort), name),
                    name))
                .ToList();

        public static Dictionary<VirtualKeyShort, ScanCodeShort> vk_to_scan = new Dictionary<VirtualKeyShort, ScanCodeShort>();
        public static Dictionary<ScanCodeShort, string> scan_to_string = new Dictionary<ScanCodeShort, string>();
        public static Dictionary<VirtualKeyShort, string> vk_to_string = new Dictionary<VirtualKeyShort, string>();

        public static string VKToString(VirtualKeyShort key) =>
            vk_to_string.TryGetValue(key, out var name) ? name : key.ToString();

        public static string ScanToString(ScanCodeShort key) =>
            scan_to_string.TryGetValue(key, out var name) ? name : key.ToString();

        public static INPUT Input(ScanCodeShort key, bool down)
        {
            var input = new INPUT { type = (uint)INPUT_TYPE.INPUT_KEYBOARD };
            input.U.ki.wScan = key;
            input.U.ki.dwFlags = KEYEVENTF.SCANCODE | (down ? 0 : KEYEVENTF.KEYUP);
            return input;
        }

        public static INPUT Input(VirtualKeyShort key, bool down)
        {
            var input = new INPUT { type = (uint)INPUT_TYPE.INPUT_KEYBOARD };
            input.U.ki.wVk = key;
            input.U.ki.dwFlags = down ? 0 : KEYEVENTF.KEYUP;
            return input;
        }

        private static readonly MOUSEEVENTF[] buttonDown = { MOUSEEVENTF.LEFTDOWN, MOUSEEVENTF.RIGHTDOWN, MOUSEEVENTF.MIDDLEDOWN, MOUSEEVENTF.XDOWN, MOUSEEVENTF.XDOWN };
        private static readonly MOUSEEVENTF[] buttonUp = { MOUSEEVENTF.LEFTUP, MOUSEEVENTF.RIGHTUP, MOUSEEVENTF.MIDDLEUP, MOUSEEVENTF.XUP, MOUSEEVENTF.XUP };

        /// <summary>
        /// Buttons are numbered 0 left, 1 right, 2 middle, 3 and 4 the first and second X button.
        /// </summary>
        public static INPUT MouseClick(int button, bool down)
        {
            var input = new INPUT { type = (uint)INPUT_TYPE.INPUT_MOUSE };
            input.U.mi.dwFlags = down ? buttonDown[button] : buttonUp[button];
            if (button >= 3)
                input.U.mi.mouseData = button == 3 ? MouseEventDataXButtons.XBUTTON1 : MouseEventDataXButtons.XBUTTON2;
            return input;
        }

        /// <summary>
        /// An absolute move to the screen position x, y: dx and dy hold 0..65535 over the primary
        /// screen, rounded up so that Windows lands on the same pixel.
        /// </summary>
        public static INPUT MouseMove(int x, int y)
        {
            var bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            var input = new INPUT { type = (uint)INPUT_TYPE.INPUT_MOUSE };
            input.U.mi.dx = (int)(((long)x * 65536 + bounds.Width - 1) / bounds.Width);
            input.U.mi.dy = (int)(((long)y * 65536 + bounds.Height - 1) / bounds.Height);
            input.U.mi.dwFlags = MOUSEEVENTF.MOVE | MOUSEEVENTF.ABSOLUTE;
            return input;
        }

        public static INPUT MouseScroll(int delta)
        {
            var input = new INPUT { type = (uint)INPUT_TYPE.INPUT_MOUSE };
            input.U.mi.mouseData = (MouseEventDataXButtons)(uint)delta;
            input.U.mi.dwFlags = MOUSEEVENTF.WHEEL;
            return input;
        }

        public static void SendNow(INPUT input)
        {
            SendInput(1, new[] { input }, Marshal.SizeOf(typeof(INPUT)));
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
    }
}
