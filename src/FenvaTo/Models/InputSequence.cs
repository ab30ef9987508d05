/*
 * A value type that holds a list of KeyTime entries and a current index. In binary form it is a
 * 4-byte count followed by each entry. Copies of the struct share one list, so Add and Clear
 * through any copy show in all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaTo.Models{
  [Serializable]
  public struct InputSequence {
    public static readonly InputSequence Empty = new InputSequence(new List<KeyTime>(0));

    /// <summary>
    /// Counts KeyTime.Size bytes for every entry. A null list counts only the 4-byte count.
    /// </summary>
    public int Size {
      get { return 
          (4) +
          KeyTime.Size * ((keys != null)? keys.Count : 0);
      }
    }

    public int current;
    public List<KeyTime> keys;

    /// <summary>
    /// The gap goes on the previous entry, and the new entry gets 0 until the next Add fills it in.
    /// keys must not be null here.
    /// </summary>
    public void Add(Keyboard.INPUT input, int timeSinceLast) {
      if (keys.Count != 0)
        keys[keys.Count - 1].time = timeSinceLast;
      keys.Add(new KeyTime(input, 0));
    }
    public void Clear() {
      keys.Clear();
    }
    /// <summary>
    /// The result refers to the same list; only current is reset to 0.
    /// </summary>
    public InputSequence Clone() {
      return new InputSequence { current = 0, keys = this.keys };
    }
    
    public InputSequence(List<KeyTime> Keys) {
      this.keys = Keys;
      this.current = 0;
    }

    public int IntoBinary(byte[] buf, int start) {
      int current = start;
      if (keys == null) {
        Array.Copy(BitConverter.GetBytes(0), 0, buf, current, 4);
        current += 4;
        return current - start;
      } else {
        Array.Copy(BitConverter.GetBytes(keys.Count), 0, buf, current, 4);
        current += 4;
        foreach (KeyTime keyTime in keys) {
          current += keyTime.IntoBinary(buf, current);
        }
        return current - start;
      }
    }
    public static int FromBinary(byte[] buf, int start, out InputSequence seq) {
      int current = start;
      int keyCount = BitConverter.ToInt32(buf, current);
      // Rejects a negative count, or one larger than the bytes left after the prefix, before the
      // list is allocated.
      if (keyCount < 0 || keyCount > buf.Length - current - 4)
        throw new ArgumentOutOfRangeException(nameof(buf), "Length field exceeds the remaining data.");
      List<KeyTime> keys = new List<KeyTime>(keyCount);
      current += 4;
      for (int i = 0; i < keyCount; i++) {
        KeyTime kt;
        current += KeyTime.FromBinary(buf, current, out kt);
        keys.Add(kt);
      }
      seq = new InputSequence(keys);
      return current - start;
    }

    public override string ToString() {
      // Joins the entries as "a, b, " and then trims the trailing separator, giving "a, b".
      return keys.Aggregate("", (a, kt) => string.Format("{0}{1}, ", a, kt)).TrimEnd(',',' ');
    }
  }
}
