/*
 * xUnit tests for the profile model. They round-trip profiles, bindings and their toggle commands
 * through the `ProfilesOut` binary format, and fill empty command targets with
 * `SetDefaultBinding`. They also check that command binaries reject unknown action indexes,
 * compare bindings by input kind, and step the toggle index. Each test builds its own objects, so
 * no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FenvaTo.Models;
using SharpDX.DirectInput;
using Xunit;
using static FenvaTo.Models.Keyboard;

namespace FenvaTo.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Passes 1 as the constructor argument and starts an empty bindings collection, so tests
        /// can add bindings directly.
        /// </summary>
        static Profile NewProfile(string name) =>
            new Profile(1) { Name = name, Bindings = new ObservableCollection<JoystickBinding>() };

        /// <summary>
        /// Builds a bound binding with no owning profile, keeping only the offset and value that
        /// `IsSameBinding` inspects.
        /// </summary>
        static JoystickBinding Controller(JoystickOffset offset, int val) =>
            new JoystickBinding(1, null) { Bound = true, offset = offset, val = val };

        [Fact]
        public void ProfilesFileKeepsProfilesAndTheirBindings()
        {
            var first = NewProfile("first");
            var second = NewProfile("second");
            second.IsDefault = true;
            var target = Guid.NewGuid();
            // The constructor lists are, in order, `macroStart`, `repeat` and `macroEnd`. The
            // assertions read them back under those names, so here the `SwitchProfile` command
            // aimed at the second profile is the `macroEnd` entry.
            var commands = new AdditionalCommands(new List<AdditionalCommand> { new AdditionalCommand(target, AdditionalCommand.StopAllMacros) },
                new List<AdditionalCommand>(), new List<AdditionalCommand> { new AdditionalCommand(second.id, AdditionalCommand.SwitchProfile) });
            // The second value of each `KeyTime` is its time, so Q is pressed with 25 and released
            // with 0.
            var up = new InputSequence(new List<KeyTime> { new KeyTime(Input(ScanCodeShort.KEY_Q, true), 25), new KeyTime(Input(ScanCodeShort.KEY_Q, false), 0) });
            // Of the numbers given to `ToggleNode`, 1 comes back as `sendDown`'s repeat count and
            // 4 as the repeat count of the single `sendUp` entry. That entry also carries the last
            // `AdditionalCommands` argument.
            var binding = new JoystickBinding(2, second)
            {
                Bound = true, offset = JoystickOffset.PointOfViewControllers1, val = 9000, isPreset = true, KBMBindingText = "text",
                toggleSequences = new[] { new ToggleNode(InputSequence.Empty, up, 1, 4, new AdditionalCommands(new List<AdditionalCommand>(), new List<AdditionalCommand>(), new List<AdditionalCommand>()), commands) }
            };
            second.Bindings.Add(binding);
            // An unbound binding checks that a false `bound` flag survives the round trip.
            second.Bindings.Add(new JoystickBinding(3, second) { Bound = false });

            var bytes = ProfilesOut.FromProfiles(new ObservableCollection<Profile> { first, second }).ToBinary();
            var read = ProfilesOut.FromBinary(bytes);

            // Profile order, names, the default flag (set only on the second profile) and binding
            // counts of 0 and 2 must all come back unchanged.
            Assert.Equal(new[] { (first.id, "first", false, 0), (second.id, "second", true, 2) },
                read.profiles.Select(p => (p.id, p.name, p.isDefault, p.bindings.Length)));
            var b = read.profiles[1].bindings[0];
            // The offset returns as a plain int, and `KBMBindingText` is read back as
            // `bindingText`.
            Assert.Equal((binding.id, true, (int)JoystickOffset.PointOfViewControllers1, 9000, true, "text"), (b.id, b.bound, b.offset, b.val, b.isPreset, b.bindingText));
            var node = Assert.Single(b.toggleSequences);
            var send = Assert.Single(node.sendUp);
            // The `sendUp` entry is paired with `int.MaxValue`, not with either repeat count.
            Assert.Equal((int.MaxValue, 4, 1), (send.Item1, send.Item2.repeatCount, node.sendDown.repeatCount));
            Assert.Equal(new[] { (ScanCodeShort.KEY_Q, 25), (ScanCodeShort.KEY_Q, 0) }, send.Item2.send.keys.Select(k => (k.key.U.ki.wScan, k.time)));
            Assert.Equal((target, (Action<AdditionalCommand>)AdditionalCommand.StopAllMacros), (send.Item2.commands.macroStart[0].targetId, send.Item2.commands.macroStart[0].action));
            Assert.Equal((second.id, (Action<AdditionalCommand>)AdditionalCommand.SwitchProfile), (send.Item2.commands.macroEnd[0].targetId, send.Item2.commands.macroEnd[0].action));
            Assert.False(read.profiles[1].bindings[1].bound);

            // Dropping even the final byte must make reading fail. Any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => ProfilesOut.FromBinary(bytes.Take(bytes.Length - 1).ToArray()));
        }

        [Fact]
        public void SetDefaultBindingFillsOnlyEmptyTargets()
        {
            var profileId = Guid.NewGuid();
            var bindingId = Guid.NewGuid();
            var kept = Guid.NewGuid();
            var commands = new AdditionalCommands(
                new List<AdditionalCommand> { new AdditionalCommand(Guid.Empty, AdditionalCommand.SwitchProfile) },
                new List<AdditionalCommand> { new AdditionalCommand(Guid.Empty, AdditionalCommand.ActivateBindingMacro) },
                new List<AdditionalCommand> { new AdditionalCommand(kept, AdditionalCommand.StopBindingMacro) });

            // Only `Guid.Empty` targets are replaced. `SwitchProfile` receives the profile id and
            // `ActivateBindingMacro` the binding id, while the `StopBindingMacro` entry keeps its
            // own target.
            commands.SetDefaultBinding(profileId, bindingId);

            Assert.Equal(new[] { profileId, bindingId, kept },
                commands.macroStart.Concat(commands.repeat).Concat(commands.macroEnd).Select(c => c.targetId));
        }

        [Fact]
        public void CommandsKeepActionAndTargetInBinaryAndRejectUnknownActions()
        {
            var target = Guid.NewGuid();
            var commands = new AdditionalCommands(
                new List<AdditionalCommand> { new AdditionalCommand(target, AdditionalCommand.ResetToggleIndex) },
                new List<AdditionalCommand> { new AdditionalCommand(target, AdditionalCommand.StopBindingMacro), new AdditionalCommand(Guid.Empty, null) },
                new List<AdditionalCommand>());
            // `Size` must match exactly what `IntoBinary` writes and `FromBinary` reads, so both
            // return values equal the buffer length.
            var buf = new byte[commands.Size];
            Assert.Equal(buf.Length, commands.IntoBinary(buf, 0));
            Assert.Equal(buf.Length, AdditionalCommands.FromBinary(buf, 0, out var read));

            Assert.Equal(commands.macroStart.Concat(commands.repeat).Select(c => (c.targetId, c.action)),
                read.macroStart.Concat(read.repeat).Select(c => (c.targetId, c.action)));
            Assert.Empty(read.macroEnd);

            // Writes the number of entries in `AdditionalCommand.commands` into the four bytes at
            // offset 28. Reading that back must raise `ArgumentOutOfRangeException` rather than
            // produce a command.
            Array.Copy(BitConverter.GetBytes(AdditionalCommand.commands.Count), 0, buf, 12 + 16, 4);
            Assert.Throws<ArgumentOutOfRangeException>(() => AdditionalCommands.FromBinary(buf, 0, out _));
        }

        [Fact]
        public void SameBindingComparesButtonsHatsAxesAndVoice()
        {
            // Buttons match on offset alone: values 128 and 0 on the same button count as the same
            // binding, but a different button does not.
            Assert.True(JoystickBinding.IsSameBinding(Controller(JoystickOffset.Buttons0 + 2, 128), Controller(JoystickOffset.Buttons0 + 2, 0)));
            Assert.False(JoystickBinding.IsSameBinding(Controller(JoystickOffset.Buttons0 + 2, 128), Controller(JoystickOffset.Buttons0 + 3, 128)));

            // Hats also compare the value, so 9000 and 18000 on the same hat are different
            // bindings.
            Assert.True(JoystickBinding.IsSameBinding(Controller(JoystickOffset.PointOfViewControllers0, 9000), Controller(JoystickOffset.PointOfViewControllers0, 9000)));
            Assert.False(JoystickBinding.IsSameBinding(Controller(JoystickOffset.PointOfViewControllers0, 9000), Controller(JoystickOffset.PointOfViewControllers0, 18000)));

            // On an axis, values 1 and -1 count as different bindings.
            Assert.True(JoystickBinding.IsSameBinding(Controller(JoystickOffset.RotationY, 1), Controller(JoystickOffset.RotationY, 1)));
            Assert.False(JoystickBinding.IsSameBinding(Controller(JoystickOffset.RotationY, 1), Controller(JoystickOffset.RotationY, -1)));

            // Marking one side as a voice binding stops an otherwise identical pair from matching.
            var voice = Controller(JoystickOffset.X, 1);
            voice.IsVoiceBinding = true;
            Assert.False(JoystickBinding.IsSameBinding(voice, Controller(JoystickOffset.X, 1)));
        }

        [Fact]
        public void ActivateMovesToTheNextToggleNodeAndWraps()
        {
            var binding = new JoystickBinding(1, null)
            {
                toggleSequences = new[] { new ToggleNode(InputSequence.Empty), new ToggleNode(InputSequence.Empty) }
            };
            // With two nodes, the index goes from 0 to 1, and the next call wraps it back to 0.
            binding.Activate();
            Assert.Equal(1, binding.toggleSequenceIndex);
            binding.Activate();
            Assert.Equal(0, binding.toggleSequenceIndex);
        }
    }
}
