/*
 * Holds one step of a toggle sequence: a sendDown binding with its delay and an ordered list of
 * sendUp bindings, each paired with an int. The shorter constructors build a single sendUp entry
 * paired with Int32.MaxValue and, when no down sequence is given, use an empty InputBinding for
 * sendDown. IntoBinary and FromBinary share one layout, and Size computes its byte length so a
 * caller can allocate the buffer first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FenvaTo.Models
{
    public class ToggleNode
    {
        public int sendDownDelay = 0;
        public InputBinding sendDown;
        public List<Tuple<int, InputBinding>> sendUp;

        /// <summary>
        /// Counts eight bytes for sendDownDelay and the sendUp count, four for each sendUp entry's
        /// int, and each InputBinding's own Size. Example: entries of size 30 and 40 with a
        /// sendDown of size 10 give (4+30)+(4+40)+8+10 = 96. sendDown and every sendUp binding must
        /// be non-null.
        /// </summary>
        public int Size
        {
            get
            {
                int ln = 0;
                if (sendUp != null)
                {
                    foreach (Tuple<int, InputBinding> seq in sendUp)
                    {
                        ln += 4 + seq.Item2.Size;
                    }
                }
                ln += 8 + sendDown.Size;
                return ln;
            }
        }

        /// <summary>
        /// Uses the given list as it is; sendDown becomes an empty InputBinding and sendDownDelay
        /// stays 0.
        /// </summary>
        public ToggleNode(List<Tuple<int, InputBinding>> toSend)
        {
            sendUp = toSend;
            sendDown = new InputBinding();
        }
        /// <summary>
        /// Used by FromBinary to rebuild a node from its decoded parts.
        /// </summary>
        public ToggleNode(InputBinding sendDown, int sendDownDelay, List<Tuple<int, InputBinding>> sendUp)
        {
            this.sendUp = sendUp;
            this.sendDown = sendDown;
            this.sendDownDelay = sendDownDelay;
        }

        public ToggleNode(InputSequence toSend)
        {
            sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(toSend)) };
            sendDown = new InputBinding();
        }
        public ToggleNode(InputSequence sendDown, InputSequence sendUp)
        {
            this.sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(sendUp)) };
            this.sendDown = new InputBinding(sendDown);
        }

        public ToggleNode(InputSequence toSend, int repeatCount)
        {
            sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(toSend, repeatCount)) };
            sendDown = new InputBinding();
        }
        public ToggleNode(InputSequence sendDown, InputSequence sendUp, int repeatDown, int repeatUp)
        {
            this.sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(sendUp, repeatUp)) };
            this.sendDown = new InputBinding(sendDown, repeatDown);
        }

        public ToggleNode(InputSequence toSend, AdditionalCommands commands)
        {
            sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(toSend, commands)) };
            sendDown = new InputBinding();
        }
        public ToggleNode(InputSequence sendDown, InputSequence sendUp, AdditionalCommands commandsDown, AdditionalCommands commandsUp)
        {
            this.sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(sendUp, commandsUp)) };
            this.sendDown = new InputBinding(sendDown, commandsDown);
        }

        public ToggleNode(InputSequence toSend, int repeatCount, AdditionalCommands commands)
        {
            sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(toSend, repeatCount, commands)) };
            sendDown = new InputBinding();
        }
        public ToggleNode(InputSequence sendDown, InputSequence sendUp, int repeatDown, int repeatUp, AdditionalCommands commandsDown, AdditionalCommands commandsUp)
        {
            this.sendUp = new List<Tuple<int, InputBinding>>() { new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(sendUp, repeatUp, commandsUp)) };
            this.sendDown = new InputBinding(sendDown, repeatDown, commandsDown);
        }

        /// <summary>
        /// Layout: sendDownDelay, the sendUp count, then each entry's int followed by its
        /// InputBinding, with sendDown last. A null sendUp is written as count 0. Returns the bytes
        /// written, which matches Size.
        /// </summary>
        public int IntoBinary(byte[] buf, int start)
        {
            int c = start;
            Array.Copy(BitConverter.GetBytes(sendDownDelay), 0, buf, c, 4);
            c += 4;
            Array.Copy(BitConverter.GetBytes(sendUp != null ? sendUp.Count : 0), 0, buf, c, 4);
            c += 4;
            if (sendUp != null)
            {
                foreach (Tuple<int, InputBinding> seq in sendUp)
                {
                    Array.Copy(BitConverter.GetBytes(seq.Item1), 0, buf, c, 4);
                    c += 4;
                    c += seq.Item2.IntoBinary(buf, c);
                }
            }
            c += sendDown.IntoBinary(buf, c);
            return c - start;
        }
        /// <summary>
        /// Mirrors IntoBinary, so sendDown is read only after all sendUp entries even though it is
        /// declared earlier. The sendUp list comes back non-null even if it was null when written.
        /// </summary>
        public static int FromBinary(byte[] buf, int start, out ToggleNode node)
        {
            int c = start;
            int sendDownDelay = BitConverter.ToInt32(buf, c);
            c += 4;
            int sendUpCount = BitConverter.ToInt32(buf, c);
            List<Tuple<int, InputBinding>> sendUp = new List<Tuple<int, InputBinding>>(sendUpCount);
            c += 4;
            InputBinding sendDown;
            for (int i = 0; i < sendUpCount; i++)
            {
                int delayTil = BitConverter.ToInt32(buf, c);
                c += 4;
                InputBinding seq;
                c += InputBinding.FromBinary(buf, c, out seq);
                sendUp.Add(new Tuple<int, InputBinding>(delayTil, seq));
            }
            c += InputBinding.FromBinary(buf, c, out sendDown);
            node = new ToggleNode(sendDown, sendDownDelay, sendUp);
            return c - start;
        }
    }
}
