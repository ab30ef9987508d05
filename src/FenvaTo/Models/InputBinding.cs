/*
 * Holds a sequence to send, a repeat count and extra commands. It serializes them as a 4-byte
 * repeat count, then the sequence's own encoding, then the commands' own encoding. IntoBinary and
 * FromBinary each return the bytes they handled, so they can nest inside a larger buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FenvaTo.Models
{
  public class InputBinding {
    public int repeatCount = 1;
    public InputSequence send;
    public AdditionalCommands commands;
    /// <summary>
    /// Size and IntoBinary both need commands to be non-null. The constructors that take no
    /// commands argument give it three empty lists.
    /// </summary>
    public int Size {
      get { 
        return 
          (4) +
          send.Size +
          commands.Size;
      }
    }

    public int IntoBinary(byte[] buf, int start) {
      int current = start;
      Array.Copy(BitConverter.GetBytes(repeatCount), 0, buf, current, 4);
      current += 4;
      current += send.IntoBinary(buf, current);
      current += commands.IntoBinary(buf, current);
      return current - start;
    }
    /// <summary>
    /// Reads in the order IntoBinary writes: repeat count, then sequence, then commands.
    /// </summary>
    public static int FromBinary(byte[] buf, int start, out InputBinding binding) {
      int current = start;
      int repeatCount = BitConverter.ToInt32(buf, current);
      current += 4;
      InputSequence inputSequence;
      current += InputSequence.FromBinary(buf, current, out inputSequence);
      AdditionalCommands ac;
      current += AdditionalCommands.FromBinary(buf, current, out ac);
      binding = new InputBinding(inputSequence, repeatCount, ac);
      return current - start;

    }
    /// <summary>
    /// Defaults are an empty sequence, repeat count 1 and no extra commands.
    /// </summary>
    public InputBinding() {
      this.send = new InputSequence(new List<KeyTime>(0));
      this.repeatCount = 1;
      this.commands = new AdditionalCommands(new List<AdditionalCommand>(0), new List<AdditionalCommand>(0), new List<AdditionalCommand>(0));
    }
    public InputBinding(InputSequence send) {
      this.send = send;
      this.repeatCount = 1;
      this.commands = new AdditionalCommands(new List<AdditionalCommand>(0), new List<AdditionalCommand>(0), new List<AdditionalCommand>(0));
    }
    public InputBinding(InputSequence send, int repeatCount) {
      this.send = send;
      this.repeatCount = repeatCount;
      this.commands = new AdditionalCommands(new List<AdditionalCommand>(0), new List<AdditionalCommand>(0), new List<AdditionalCommand>(0));
    }
    public InputBinding(InputSequence send, AdditionalCommands commands) {
      this.send = send;
      this.repeatCount = 1;
      this.commands = commands;
    }
    public InputBinding(InputSequence send, int repeatCount, AdditionalCommands commands) {
      this.send = send;
      this.repeatCount = repeatCount;
      this.commands = commands;
    }
  }
}
