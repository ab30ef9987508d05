/*
 * Holds a binding as plain fields, converts it to and from JoystickBinding, and writes it to and
 * reads it from a byte buffer. Callers can use Size to allocate the buffer. IntoBinary then writes
 * the fields in a fixed order, and FromBinary reads them back in that same order, so the two
 * methods must change together. Each method returns the number of bytes it handled, so the caller
 * can move its offset forward. Each string takes a 4-byte length and one byte per character, and
 * toggle nodes encode themselves through ToggleNode's own methods.
 */
using System;

namespace FenvaTo.Models{
  [Serializable]
  public class BindingOut {
    public Guid id;
    public bool isPreset;
    public float volumeThreshold;
    public float voiceConfidence;
    public bool voiceBinding;
    public string bindingText;
    public string voiceCommand;
    public string description;
    public bool bound;
    public int offset;
    public int val;
    public ToggleNode[] toggleSequences;
    /// <summary>
    /// Gives the number of bytes IntoBinary will write. That is 51 fixed bytes (the flags, the
    /// Guid, two floats, four length prefixes, offset and val), plus one byte per character of the
    /// three strings, plus each toggle node's Size. For example, bindingText "ab" with no voice
    /// command, no description and no toggles gives 53.
    /// </summary>
    public int Size {
      get {
        int seqSize = 0;
        if (toggleSequences != null) {
          foreach (ToggleNode s in toggleSequences)
            seqSize += s.Size;
        }
        return 
          (1 + 16) +
          (4 + 4) + 
          (1 + 4) + 
          ((voiceCommand != null) ? voiceCommand.Length : 0) + 
          (4) + 
          ((description != null) ? description.Length : 0) + 
          (4 + 1 + 4 + 4) + (4) +
          ((bindingText != null) ? bindingText.Length : 0)+
          ((toggleSequences != null) ? seqSize : 0);
      }
    }
    /// <summary>
    /// buf must have at least Size bytes free from start. The return value is the number of bytes
    /// written.
    /// </summary>
    public int IntoBinary(byte[] buf, int start) {
      int current = start;

      buf[current] = (byte)((isPreset) ? 1 : 0);
      current += 1;

      Array.Copy(id.ToByteArray(), 0, buf, current, 16);
      current += 16;

      Array.Copy(BitConverter.GetBytes(volumeThreshold), 0, buf, current, 4);
      current += 4;
      Array.Copy(BitConverter.GetBytes(voiceConfidence), 0, buf, current, 4);
      current += 4;

      buf[current] = (byte)((voiceBinding) ? 1 : 0);
      current += 1;

      // A null string is written as length 0 with no characters after it.
      Array.Copy(BitConverter.GetBytes((bindingText != null) ? bindingText.Length : 0), 0, buf, current, 4);
      current += 4;
      if (bindingText != null) {
        for (int i = 0; i < bindingText.Length; i++) {
          buf[current] = (byte)bindingText[i];
          current += 1;
        }
      }
      Array.Copy(BitConverter.GetBytes((voiceCommand != null) ? voiceCommand.Length : 0), 0, buf, current, 4);
      current += 4;
      if (voiceCommand != null) {
        for (int i = 0; i < voiceCommand.Length; i++) {
          buf[current] = (byte)voiceCommand[i];
          current += 1;
        }
      }
      Array.Copy(BitConverter.GetBytes((description != null) ? description.Length : 0), 0, buf, current, 4);
      current += 4;
      if (description != null) {
        for (int i = 0; i < description.Length; i++) {
          buf[current] = (byte)description[i];
          current += 1;
        }
      }
      buf[current] = (byte)((bound) ? 1 : 0);
      current += 1;
      Array.Copy(BitConverter.GetBytes(offset), 0, buf, current, 4);
      current += 4;
      Array.Copy(BitConverter.GetBytes(val), 0, buf, current, 4);
      current += 4;
      // The node count comes first, then each node, advancing by the count that node reports.
      Array.Copy(BitConverter.GetBytes((toggleSequences != null) ? toggleSequences.Length : 0), 0, buf, current, 4);
      current += 4;
      if (toggleSequences != null) {
        foreach (ToggleNode toggleNode in toggleSequences) {
          current += toggleNode.IntoBinary(buf, current);
        }
      }
      return current - start;
    }
    /// <summary>
    /// Strings that were null when written come back as empty strings, and a null toggleSequences
    /// comes back as an empty array, so a round trip does not restore nulls.
    /// </summary>
    public static int FromBinary(byte[] buf, int start, out BindingOut binding) {
      int current = start;
      BindingOut b = new BindingOut();


      b.isPreset = (buf[current] == 1);
      current += 1;

      byte[] guidBytes = new byte[16];
      Array.Copy(buf, current, guidBytes, 0, 16);
      current += 16;
      b.id = new Guid(guidBytes);
      b.volumeThreshold = BitConverter.ToSingle(buf, current);
      current += 4;
      b.voiceConfidence = BitConverter.ToSingle(buf, current);
      current += 4;

      b.voiceBinding = buf[current] == 1;
      current += 1;
      // ReadLength throws before the array is allocated if the prefix is negative or larger than
      // the bytes that remain.
      char[] chars = new char[ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)buf[current];
        current += 1;
      }
      b.bindingText = new string(chars);
      chars = new char[ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)buf[current];
        current += 1;
      }
      b.voiceCommand = new string(chars);
      chars = new char[ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)buf[current];
        current += 1;
      }
      b.description = new string(chars);
      b.bound = buf[current] == 1;
      current += 1;
      b.offset = BitConverter.ToInt32(buf, current);
      current += 4;
      b.val = BitConverter.ToInt32(buf, current);
      current += 4;
      int len = ReadLength(buf, current);
      current += 4;
      b.toggleSequences = new ToggleNode[len];
      for (int i = 0; i < len; i++) {
        ToggleNode toggleNode;
        current += ToggleNode.FromBinary(buf, current, out toggleNode);
        b.toggleSequences[i] = toggleNode;
      }
      binding = b;
      return current - start;
    }
    /// <summary>
    /// Checks a 4-byte length prefix at current against the bytes left after it. For a 100-byte
    /// buffer and current 90, a value below 0 or above 6 throws ArgumentOutOfRangeException.
    /// </summary>
    internal static int ReadLength(byte[] buf, int current) {
      int length = BitConverter.ToInt32(buf, current);
      if (length < 0 || length > buf.Length - current - 4)
        throw new ArgumentOutOfRangeException(nameof(buf), "Length field exceeds the remaining data.");
      return length;
    }
    /// <summary>
    /// toggleSequences is copied as the same array reference, not as a new array.
    /// </summary>
    public static BindingOut FromJoystickBinding(JoystickBinding b) {
      BindingOut bindingOut = new BindingOut();
      bindingOut.id = b.id;
      bindingOut.bound = b.Bound;
      bindingOut.offset = (int)b.offset;
      bindingOut.val = b.val;
      bindingOut.description = b.Description;
      bindingOut.voiceBinding = b.IsVoiceBinding;
      bindingOut.voiceCommand = b.VoiceCommand;
      bindingOut.voiceConfidence = b.voiceConfidence;
      bindingOut.volumeThreshold = b.volumeThreshold;
      bindingOut.toggleSequences = b.toggleSequences;
      bindingOut.bindingText = b.KBMBindingText;
      bindingOut.isPreset = b.isPreset;
      return bindingOut;
    }
    /// <summary>
    /// An empty id is replaced on this object itself, so repeated calls give bindings with the same
    /// id.
    /// </summary>
    public JoystickBinding ToJoystickBinding(Profile profile) {
      if (this.id == Guid.Empty)
        this.id = Guid.NewGuid();
      // The command text is derived from offset and val only when the binding is bound; otherwise
      // it is null.
      JoystickBinding j = new JoystickBinding(MainWindow.GetBindingSessionId(), profile) {id = this.id,Bound = bound, val = val, offset = (SharpDX.DirectInput.JoystickOffset)offset,
        JoystickBindingText = bound ? JoystickBinding.GetCommand((SharpDX.DirectInput.JoystickOffset)offset, val) : null };
      j.BindInput(this.toggleSequences, this.bindingText);
      j.Description = description;
      j.IsVoiceBinding = this.voiceBinding;
      j.VoiceCommand = voiceCommand ?? "";
      // Zero counts as unset: confidence falls back to 0.5 and threshold to 0.01.
      j.voiceConfidence = voiceConfidence == 0? 0.5f : voiceConfidence;
      j.volumeThreshold = volumeThreshold == 0f? 0.01f : volumeThreshold;
      j.isPreset = isPreset;
      return j;
    }

    public BindingOut() {

    }

    /// <summary>
    /// Wraps the two sequences in a single ToggleNode.
    /// </summary>
    public BindingOut(InputSequence inputDown, InputSequence inputUp, string bindingText = null, bool isPreset = false) {
      this.toggleSequences = new[] { new ToggleNode(inputDown, inputUp) };
      this.bindingText = bindingText;
      this.isPreset = isPreset;
    }
    public BindingOut(InputSequence inputDown, InputSequence inputUp,int repeatCountDown, int repeatCountUp, string bindingText = null, bool isPreset = false) {
      this.toggleSequences = new[] { new ToggleNode(inputDown, inputUp, repeatCountDown, repeatCountUp) };
      this.bindingText = bindingText;
      this.isPreset = isPreset;
    }
    public BindingOut(ToggleNode[] toggleSequence, string bindingText = null, bool isPreset = false) {
      this.toggleSequences = toggleSequence;
      this.bindingText = bindingText;
      this.isPreset = isPreset;
    }
  }
}
