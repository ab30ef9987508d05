/*
 * Encodes a single scripted side effect as a target Guid plus one of a fixed set of static
 * handlers, and groups such commands into three phases run at the start of a macro, on each repeat
 * and at its end. AdditionalCommand.Invoke passes itself to its handler through
 * MainWindow.Dispatch, and each handler looks up profiles or bindings on MainWindow.main by
 * targetId. The static commands list is shared by both binary methods. IntoBinary stores a handler
 * as its position in that list and FromBinary turns the position back into the handler, so saved
 * data depends on the list keeping its order. AdditionalCommands writes three counts and then the
 * commands of each phase in turn, and reads them back the same way.
 */
using FenvaTo.Views;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

namespace FenvaTo.Models
{
    [Serializable]
    public class AdditionalCommand
    {
        /// <summary>
        /// Twenty bytes per serialized command: the 16-byte array from Guid.ToByteArray followed by
        /// a 4-byte handler index, matching what IntoBinary writes and FromBinary reads.
        /// </summary>
        public const int Size = 20; // 16+4
        public Guid targetId;
        public Action<AdditionalCommand> action;
        /// <summary>
        /// Passes this instance to the handler so a static handler can read targetId; with a null
        /// action the lambda does nothing.
        /// </summary>
        public void Invoke()
        {
            MainWindow.Dispatch(() => action?.Invoke(this));
        }
        /// <summary>
        /// Parameterless constructor used only by FromBinary, which fills both fields afterwards.
        /// </summary>
        private AdditionalCommand() { }
        public AdditionalCommand(Guid TargetId, Action<AdditionalCommand> Action)
        {
            targetId = TargetId;
            action = Action;
        }

        public static void Initialize()
        {
            // force initialization of action list
        }

        /// <summary>
        /// Does nothing when there is no main window or when GetBindingWithId returns null for the
        /// target.
        /// </summary>
        public static void ActivateBindingMacro(AdditionalCommand cmd)
        {
            if (MainWindow.main != null)
                MainWindow.main.GetBindingWithId(cmd.targetId)?.Activate();
        }
        /// <summary>
        /// Searches every profile's bindings in order and stops only the first binding whose id
        /// equals targetId; any later binding with the same id is not stopped.
        /// </summary>
        public static void StopBindingMacro(AdditionalCommand cmd)
        {
            if (MainWindow.main == null) return;
            foreach (Profile profile in MainWindow.main.Profiles)
            {
                foreach (JoystickBinding jsb in profile.Bindings)
                {
                    if (jsb.id == cmd.targetId)
                    {
                        jsb.Stop();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Selects the first profile whose id matches targetId; with no match the current selection
        /// stays as it is.
        /// </summary>
        public static void SwitchProfile(AdditionalCommand cmd)
        {
            if (MainWindow.main != null)
            {
                Profile targetProfile = MainWindow.main.Profiles.FirstOrDefault(a => a.id == cmd.targetId);
                if (targetProfile != null)
                    MainWindow.main.SelectedProfile = targetProfile;
            }
        }
        /// <summary>
        /// Ignores targetId and calls Stop on every binding of every profile.
        /// </summary>
        public static void StopAllMacros(AdditionalCommand cmd)
        {
            if (MainWindow.main == null) return;
            foreach (Profile profile in MainWindow.main.Profiles)
            {
                foreach (JoystickBinding jsb in profile.Bindings)
                {
                    jsb.Stop();
                }
            }
        }

        /// <summary>
        /// Sets toggleSequenceIndex to 0 on the first binding whose id matches, searching profiles
        /// in order, and leaves any later binding with the same id untouched.
        /// </summary>
        public static void ResetToggleIndex(AdditionalCommand cmd)
        {
            if (MainWindow.main == null) return;
            foreach (Profile profile in MainWindow.main.Profiles)
            {
                foreach (JoystickBinding jsb in profile.Bindings)
                {
                    if (jsb.id == cmd.targetId)
                    {
                        jsb.toggleSequenceIndex = 0;
                        return;
                    }
                }
            }
        }

        // Actions and their relative orders for loading from binary
        public static List<Action<AdditionalCommand>> commands = new List<Action<AdditionalCommand>>()
        {
            null,
            ActivateBindingMacro,
            StopBindingMacro,
            SwitchProfile,
            StopAllMacros,
            ResetToggleIndex
        };

        /// <summary>
        /// Writes the Guid, then the handler's position in commands in BitConverter's platform byte
        /// order, and returns the byte count, always 20. Example: start 100 puts the Guid in bytes
        /// 100 to 115 and the index in 116 to 119. The buffer must already have Size bytes free
        /// from start. A null action is written as 0 because the list begins with null; a handler
        /// not in the list is written as -1.
        /// </summary>
        public int IntoBinary(byte[] buf, int start)
        {
            int c = start;
            byte[] targetId = this.targetId.ToByteArray();
            Array.Copy(targetId, 0, buf, c, targetId.Length);
            c += targetId.Length;
            // IndexOf relies on delegate equality, so any delegate for the same static method
            // matches the list entry.
            byte[] cmdId = BitConverter.GetBytes(commands.IndexOf(action));
            Array.Copy(cmdId, 0, buf, c, cmdId.Length);
            c += cmdId.Length;
            return c - start;
        }
        /// <summary>
        /// Reverses IntoBinary by reading 16 bytes into a Guid, then a 4-byte index that is looked
        /// up in commands. The index must be a valid position in commands or the lookup throws;
        /// index 0 yields a command with a null action.
        /// </summary>
        public static int FromBinary(byte[] buf, int start, out AdditionalCommand command)
        {
            AdditionalCommand ret = new AdditionalCommand();
            int c = start;
            byte[] targetArr = new byte[16];
            Array.Copy(buf, c, targetArr, 0, targetArr.Length);
            ret.targetId = new Guid(targetArr);
            c += targetArr.Length;
            ret.action = AdditionalCommand.commands[BitConverter.ToInt32(buf, c)];
            c += 4;
            command = ret;
            return c - start;
        }
    }

    [Serializable]
    public class AdditionalCommands
    {
        /// <summary>
        /// Twelve header bytes for the three counts plus 20 per command, with a null list counted
        /// as empty. Example: two start commands, one repeat command and no end commands give 3 *
        /// 20 + 12 = 72.
        /// </summary>
        public int Size => ( // additional commands
            (macroStart != null ? macroStart.Count : 0) +
            (repeat != null ? repeat.Count : 0) +
            (macroEnd != null ? macroEnd.Count : 0)
            ) * AdditionalCommand.Size + (4 * 3);
        public List<AdditionalCommand> macroStart = new List<AdditionalCommand>();
        public List<AdditionalCommand> repeat = new List<AdditionalCommand>();
        public List<AdditionalCommand> macroEnd = new List<AdditionalCommand>();
        /// <summary>
        /// Keeps the given list references without copying them, so later changes to those lists
        /// show up in this object too.
        /// </summary>
        public AdditionalCommands(List<AdditionalCommand> macroStart,
            List<AdditionalCommand> repeat,
            List<AdditionalCommand> macroEnd)
        {
            this.macroStart = macroStart;
            this.repeat = repeat;
            this.macroEnd = macroEnd;
        }
        /// <summary>
        /// Wraps one command as the only start command and leaves the repeat and end lists empty
        /// rather than null.
        /// </summary>
        public AdditionalCommands(AdditionalCommand macroStart)
        {
            this.macroStart = new List<AdditionalCommand>() { macroStart };
            repeat = new List<AdditionalCommand>(0);
            macroEnd = new List<AdditionalCommand>(0);
        }

        /// <summary>
        /// Runs the start commands in list order and skips a null list; InvokeRepeat and InvokeEnd
        /// do the same for their phases.
        /// </summary>
        public void InvokeStart()
        {
            if (macroStart == null)
                return;
            foreach (AdditionalCommand cmd in macroStart)
            {
                cmd.Invoke();
            }
        }
        public void InvokeRepeat()
        {
            if (repeat == null)
                return;
            foreach (AdditionalCommand cmd in repeat)
            {
                cmd.Invoke();
            }
        }
        public void InvokeEnd()
        {
            if (macroEnd == null)
                return;
            foreach (AdditionalCommand cmd in macroEnd)
            {
                cmd.Invoke();
            }
        }

        /// <summary>
        /// Layout: three 4-byte counts in the order start, repeat, end, followed by the 20-byte
        /// records of each list in that same order, so FromBinary can read all counts before any
        /// record. A null list is written as count 0 with no records. Returns the bytes written,
        /// which equals Size.
        /// </summary>
        public int IntoBinary(byte[] buf, int start)
        {
            int c = start;
            Array.Copy(BitConverter.GetBytes(macroStart != null ? macroStart.Count : 0), 0, buf, c, 4);
            c += 4;
            Array.Copy(BitConverter.GetBytes(repeat != null ? repeat.Count : 0), 0, buf, c, 4);
            c += 4;
            Array.Copy(BitConverter.GetBytes(macroEnd != null ? macroEnd.Count : 0), 0, buf, c, 4);
            c += 4;
            if (macroStart != null)
            {
                foreach (AdditionalCommand cmd in macroStart)
                {
                    c += cmd.IntoBinary(buf, c);
                }
            }
            if (repeat != null)
            {
                foreach (AdditionalCommand cmd in repeat)
                {
                    c += cmd.IntoBinary(buf, c);
                }
            }
            if (macroEnd != null)
            {
                foreach (AdditionalCommand cmd in macroEnd)
                {
                    c += cmd.IntoBinary(buf, c);
                }
            }
            return c - start;
        }
        /// <summary>
        /// Reads the three counts first, then exactly that many records for each phase in order,
        /// and returns the total bytes consumed. The result always has three non-null lists, so a
        /// list that was null when written comes back empty.
        /// </summary>
        public static int FromBinary(byte[] buf, int start, out AdditionalCommands commands)
        {
            int c = start;
            int startNodeCount = BitConverter.ToInt32(buf, c);
            List<AdditionalCommand> startCmds = new List<AdditionalCommand>(startNodeCount);
            c += 4;
            int repeatNodeCount = BitConverter.ToInt32(buf, c);
            List<AdditionalCommand> repeatCmds = new List<AdditionalCommand>(repeatNodeCount);
            c += 4;
            int endNodeCount = BitConverter.ToInt32(buf, c);
            List<AdditionalCommand> endCmds = new List<AdditionalCommand>(endNodeCount);
            c += 4;
            for (int i = 0; i < startNodeCount; i++)
            {
                AdditionalCommand cmd;
                c += AdditionalCommand.FromBinary(buf, c, out cmd);
                startCmds.Add(cmd);
            }
            for (int i = 0; i < repeatNodeCount; i++)
            {
                AdditionalCommand cmd;
                c += AdditionalCommand.FromBinary(buf, c, out cmd);
                repeatCmds.Add(cmd);
            }
            for (int i = 0; i < endNodeCount; i++)
            {
                AdditionalCommand cmd;
                c += AdditionalCommand.FromBinary(buf, c, out cmd);
                endCmds.Add(cmd);
            }
            commands = new AdditionalCommands(startCmds, repeatCmds, endCmds);
            return c - start;
        }
        /// <summary>
        /// Fills in only commands whose targetId is Guid.Empty. SwitchProfile commands get
        /// profileId, and every other command, including one with a null action, gets joystickId.
        /// Commands that already have a target keep it.
        /// </summary>
        public void SetDefaultBinding(Guid profileId, Guid joystickId)
        {
            if (macroStart != null)
                for (int i = 0; i < macroStart.Count; i++)
                    if (macroStart[i].targetId == Guid.Empty)
                        if (macroStart[i].action != AdditionalCommand.SwitchProfile) macroStart[i].targetId = joystickId;
                        else macroStart[i].targetId = profileId;
            if (repeat != null)
                for (int i = 0; i < repeat.Count; i++)
                    if (repeat[i].targetId == Guid.Empty)
                        if (repeat[i].action != AdditionalCommand.SwitchProfile) repeat[i].targetId = joystickId;
                        else repeat[i].targetId = profileId;
            if (macroEnd != null)
                for (int i = 0; i < macroEnd.Count; i++)
                    if (macroEnd[i].targetId == Guid.Empty)
                        if (macroEnd[i].action != AdditionalCommand.SwitchProfile) macroEnd[i].targetId = joystickId;
                        else macroEnd[i].targetId = profileId;

        }
    }
}
