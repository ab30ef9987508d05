using System;
using System.Collections.Generic;
using System.Linq;
using FenvaTo.Models;
using Localization;
using Xunit;
using static FenvaTo.Models.Keyboard;

namespace FenvaTo.Tests
{
    public class InputTests
    {
        static readonly string None = StringTable.GetString85();

        static InputSequence Sequence(params INPUT[] inputs)
        {
            var sequence = new InputSequence(new List<KeyTime>());
            foreach (var input in inputs)
                sequence.Add(input, 10);
            return sequence;
        }

        // One key's text as the recorded sequence shows it: the held modifiers, then the key.
        static string Shown(string ctrl, string alt, string shift, string key) =>
            (ctrl + alt + shift + key).TrimEnd(' ', '+') + StringTable.GetString117();

        [Fact]
        public void SequenceTextShowsHeldModifiersLoneModifiersMouseAndMixedInput()
        {
            var ctrlC = Sequence(Input(ScanCodeShort.VK_CONTROL, true), Input(ScanCodeShort.KEY_C, true),
                Input(ScanCodeShort.KEY_C, false), Input(ScanCodeShort.VK_CONTROL, false));
            Assert.Equal(None + Shown(StringTable.GetString114(), None, None, ScanToString(ScanCodeShort.KEY_C)),
                JoystickBinding.GetInputString(ctrlC));

            var loneAlt = Sequence(Input(ScanCodeShort.MENU, true), Input(ScanCodeShort.MENU, false));
            Assert.Equal(None + Shown(None, StringTable.GetString115(), None, None), JoystickBinding.GetSequenceString(loneAlt));

            var click = Sequence(MouseClick(0, true), MouseClick(0, false));
            Assert.Equal(StringTable.GetString90(), JoystickBinding.GetInputString(click));

            var mixed = Sequence(Input(VirtualKeyShort.LEFT, true), MouseClick(1, true), MouseClick(1, false), Input(VirtualKeyShort.LEFT, false));
            Assert.Equal(StringTable.GetString89() + None + Shown(None, None, None, VKToString(VirtualKeyShort.LEFT)),
                JoystickBinding.GetInputString(mixed));
        }

        [Fact]
        public void HookModifiersMapToScanCodesThatCountAsModifiers()
        {
            var table = vktoscanlist.ToDictionary(k => k.Item1, k => k.Item2);
            Assert.True(JoystickBinding.IsAlt(table[VirtualKeyShort.LMENU]) && JoystickBinding.IsAlt(table[VirtualKeyShort.RMENU]));
            Assert.True(JoystickBinding.IsControl(table[VirtualKeyShort.LCONTROL]) && JoystickBinding.IsControl(table[VirtualKeyShort.RCONTROL]));
            Assert.True(JoystickBinding.IsShift(table[VirtualKeyShort.LSHIFT]) && JoystickBinding.IsShift(table[VirtualKeyShort.RSHIFT]));
            Assert.False(JoystickBinding.IsModifierKey(table[VirtualKeyShort.KEY_A]));
        }

        [Fact]
        public void AddStoresEachGapOnThePreviousKey()
        {
            var sequence = new InputSequence(new List<KeyTime>());
            sequence.Add(Input(ScanCodeShort.KEY_A, true), 500);
            sequence.Add(Input(ScanCodeShort.KEY_A, false), 30);
            sequence.Add(MouseClick(0, true), 70);
            Assert.Equal(new[] { 30, 70, 0 }, sequence.keys.Select(k => k.time));
        }

        [Fact]
        public void KeyboardAndMouseRecordsKeepEveryFieldInBinary()
        {
            var numpad = Input(ScanCodeShort.NUMPAD7, false);
            numpad.U.ki.wVk = VirtualKeyShort.NUMPAD7;
            var wheel = MouseScroll(-120);
            wheel.U.mi.dx = 32767;
            wheel.U.mi.dy = -5;
            var sequence = new InputSequence(new List<KeyTime> { new KeyTime(numpad, 15), new KeyTime(wheel, 40), new KeyTime(MouseClick(4, true), 0) });

            var buf = new byte[sequence.Size];
            Assert.Equal(buf.Length, sequence.IntoBinary(buf, 0));
            Assert.Equal(buf.Length, InputSequence.FromBinary(buf, 0, out var read));

            Assert.Equal(3, read.keys.Count);
            var key = read.keys[0];
            Assert.Equal((1u, 15, VirtualKeyShort.NUMPAD7, ScanCodeShort.NUMPAD7, KEYEVENTF.SCANCODE | KEYEVENTF.KEYUP),
                (key.key.type, key.time, key.key.U.ki.wVk, key.key.U.ki.wScan, key.key.U.ki.dwFlags));
            var mouse = read.keys[1];
            Assert.Equal((0u, 40, 32767, -5, -120, MOUSEEVENTF.WHEEL),
                (mouse.key.type, mouse.time, mouse.key.U.mi.dx, mouse.key.U.mi.dy, (int)mouse.key.U.mi.mouseData, mouse.key.U.mi.dwFlags));
            Assert.Equal((MouseEventDataXButtons.XBUTTON2, MOUSEEVENTF.XDOWN), (read.keys[2].key.U.mi.mouseData, read.keys[2].key.U.mi.dwFlags));
        }

        [Fact]
        public void KeyCountBeyondTheBytesLeftThrows()
        {
            var sequence = Sequence(Input(ScanCodeShort.KEY_A, true));
            var buf = new byte[sequence.Size];
            sequence.IntoBinary(buf, 0);
            Array.Copy(BitConverter.GetBytes(buf.Length), buf, 4);
            Assert.Throws<ArgumentOutOfRangeException>(() => InputSequence.FromBinary(buf, 0, out _));
        }
    }
}
