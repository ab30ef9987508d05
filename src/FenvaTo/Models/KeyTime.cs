using System;

namespace FenvaTo.Models{
  /// <summary>
  /// One input to send and the time in milliseconds to wait after it, before the next one.
  /// </summary>
  [Serializable]
  public class KeyTime {
    /// <summary>
    /// Type and time, then four 4-byte fields: wVk and wScan (2 bytes each), flags and 8 zero bytes
    /// for a key; dx, dy, mouseData and flags for the mouse.
    /// </summary>
    public const int Size = 4 + 4 + 16;

    public Keyboard.INPUT key;
    public int time;

    public KeyTime(Keyboard.INPUT key, int time) {
      this.key = key;
      this.time = time;
    }

    public int IntoBinary(byte[] buf, int start) {
      int current = start;
      Array.Copy(BitConverter.GetBytes(key.type), 0, buf, current, 4);
      current += 4;
      Array.Copy(BitConverter.GetBytes(time), 0, buf, current, 4);
      current += 4;
      if (key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD) {
        Array.Copy(BitConverter.GetBytes((short)key.U.ki.wVk), 0, buf, current, 2);
        current += 2;
        Array.Copy(BitConverter.GetBytes((short)key.U.ki.wScan), 0, buf, current, 2);
        current += 2;
        Array.Copy(BitConverter.GetBytes((uint)key.U.ki.dwFlags), 0, buf, current, 4);
        current += 4;
        Array.Clear(buf, current, 8);
        current += 8;
      } else {
        Array.Copy(BitConverter.GetBytes(key.U.mi.dx), 0, buf, current, 4);
        current += 4;
        Array.Copy(BitConverter.GetBytes(key.U.mi.dy), 0, buf, current, 4);
        current += 4;
        Array.Copy(BitConverter.GetBytes((uint)key.U.mi.mouseData), 0, buf, current, 4);
        current += 4;
        Array.Copy(BitConverter.GetBytes((uint)key.U.mi.dwFlags), 0, buf, current, 4);
        current += 4;
      }
      return current - start;
    }

    public static int FromBinary(byte[] buf, int start, out KeyTime keyTime) {
      int current = start;
      Keyboard.INPUT input = new Keyboard.INPUT();
      input.type = BitConverter.ToUInt32(buf, current);
      current += 4;
      int time = BitConverter.ToInt32(buf, current);
      current += 4;
      if (input.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD) {
        input.U.ki.wVk = (Keyboard.VirtualKeyShort)BitConverter.ToInt16(buf, current);
        current += 2;
        input.U.ki.wScan = (Keyboard.ScanCodeShort)BitConverter.ToInt16(buf, current);
        current += 2;
        input.U.ki.dwFlags = (Keyboard.KEYEVENTF)BitConverter.ToUInt32(buf, current);
        current += 4 + 8;
      } else {
        input.U.mi.dx = BitConverter.ToInt32(buf, current);
        current += 4;
        input.U.mi.dy = BitConverter.ToInt32(buf, current);
        current += 4;
        input.U.mi.mouseData = (Keyboard.MouseEventDataXButtons)BitConverter.ToUInt32(buf, current);
        current += 4;
        input.U.mi.dwFlags = (Keyboard.MOUSEEVENTF)BitConverter.ToUInt32(buf, current);
        current += 4;
      }
      keyTime = new KeyTime(input, time);
      return current - start;
    }

    public override string ToString() {
      if (key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD) {
        string name = (short)key.U.ki.wVk > 0 ? Keyboard.VKToString(key.U.ki.wVk) : Keyboard.ScanToString(key.U.ki.wScan);
        return string.Format("{0} {1} {2}ms", name, key.U.ki.dwFlags, time);
      }
      return string.Format("{0} {1},{2} {3} {4}ms", key.U.mi.dwFlags, key.U.mi.dx, key.U.mi.dy, (int)key.U.mi.mouseData, time);
    }
  }
}
