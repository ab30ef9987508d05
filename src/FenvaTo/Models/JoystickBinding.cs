/*
 * Maps one joystick control (a button, a POV hat direction or one side of an axis), or a voice
 * trigger, onto a cycle of keyboard and mouse input sequences, and builds the display text for
 * both sides of that mapping. The Bind methods record the control and the ToggleNode array, and
 * they push text into the dependency properties through the application dispatcher. At run time
 * Invoke turns each reading into an active or inactive state. On a press or release edge it calls
 * InvokeSequence, which picks a down or timed up step and starts an async SendInput task. Stop,
 * repeatIndex and cancellationIdx are shared with those tasks so that a release or a rebind can
 * halt a running sequence. The static helpers classify DirectInput offsets and Windows INPUT
 * records and render them as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Localization;

namespace FenvaTo.Models
{
    /// <summary>
    /// Represents a joystick binding
    /// </summary>
    public class JoystickBinding : DependencyObject
    {
        public float volumeThreshold = 0.01f;
        public float voiceConfidence = 0.5f;

        /// <summary>
        /// The dependency properties below take their registered names from the string table;
        /// VoiceCommand, Description and KBMBinding share one default, while SessionId, Bound and
        /// JoystickBinding use the type defaults (0, false, null).
        /// </summary>
        public static readonly DependencyProperty IsVoiceBindingProperty = DependencyProperty.Register(StringTable.GetString118(), typeof(bool), typeof(JoystickBinding), new PropertyMetadata(false));

        public static readonly DependencyProperty VoiceCommandProperty = DependencyProperty.Register(StringTable.GetString119(), typeof(string), typeof(JoystickBinding), new PropertyMetadata(StringTable.GetString85()));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(StringTable.GetString120(), typeof(string), typeof(JoystickBinding), new PropertyMetadata(StringTable.GetString85()));

        public static readonly DependencyProperty SessionIdProperty = DependencyProperty.Register(StringTable.GetString121(), typeof(int), typeof(JoystickBinding));

        public static readonly DependencyProperty BoundProperty = DependencyProperty.Register(StringTable.GetString122(), typeof(bool), typeof(JoystickBinding));

        public static readonly DependencyProperty JoystickBindingProperty = DependencyProperty.Register(StringTable.GetString123(), typeof(string), typeof(JoystickBinding));

        public static readonly DependencyProperty KBMBindingProperty = DependencyProperty.Register(StringTable.GetString124(), typeof(string), typeof(JoystickBinding), new PropertyMetadata(StringTable.GetString85()));

        /// <summary>
        /// Shared by every instance; MousePositioningFix maps preset mouse moves onto this
        /// rectangle, so setting it affects all bindings at once.
        /// </summary>
        public static System.Drawing.Rectangle targetMonitor;
        public Profile profile;

        public bool IsVoiceBinding
        {
            get { return (bool)GetValue(IsVoiceBindingProperty); }
            set { SetValue(IsVoiceBindingProperty, value); }
        }

        public string VoiceCommand
        {
            get { return (string)GetValue(VoiceCommandProperty); }
            set { SetValue(VoiceCommandProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public int SessionId
        {
            get { return (int)GetValue(SessionIdProperty); }
            set { SetValue(SessionIdProperty, value); }
        }

        public bool Bound
        {
            get { return (bool)GetValue(BoundProperty); }
            set { SetValue(BoundProperty, value); }
        }

        public string JoystickBindingText
        {
            get { return (string)GetValue(JoystickBindingProperty); }
            set { SetValue(JoystickBindingProperty, value); }
        }

        public string KBMBindingText
        {
            get { return (string)GetValue(KBMBindingProperty); }
            set { SetValue(KBMBindingProperty, value); }
        }

        /// <summary>
        /// Midpoint that BindJoystick uses to reduce a bound axis reading to its side; Invoke
        /// measures live readings against the same value.
        /// </summary>
        private static readonly short AXIS_CENTER = short.MaxValue;

        /// <summary>
        /// Indexed by the bound POV angle divided by 9000, so the entries follow 0, 9000, 18000 and
        /// 27000 hundredths of a degree in that order.
        /// </summary>
        private static readonly string[] POV_ANGLES = new string[4]
        {
            StringTable.GetString112(),
            StringTable.GetString125(),
            StringTable.GetString111(),
            StringTable.GetString126()
        };

        /// <summary>
        /// Fresh for each instance; SetDefaultBinding passes it with the profile id to every
        /// command set.
        /// </summary>
        public System.Guid id = System.Guid.NewGuid();
        public SharpDX.DirectInput.JoystickOffset offset;
        public int val;
        public bool isPreset = false;
        /// <summary>
        /// Nodes are used in turn: each release advances toggleSequenceIndex and wraps it to 0, so
        /// consecutive presses step through the array.
        /// </summary>
        public ToggleNode[] toggleSequences = new ToggleNode[0];
        public int toggleSequenceIndex;

        /// <summary>
        /// Pass counter for the running SendInput loop; Stop pushes it to int.MaxValue so the loop
        /// ends, and InvokeSequence resets it to 0 before a new start.
        /// </summary>
        public int repeatIndex;

        private bool joystickBindingActive = true;
        /// <summary>
        /// Active state from the previous Invoke; comparing it with the new state turns readings
        /// into press and release edges.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// The task currently sending input; a null or completed task lets a new sequence start. It
        /// is replaced both in InvokeSequence and from inside the delayed SendInput.
        /// </summary>
        private volatile System.Threading.Tasks.Task repeatTask;
        /// <summary>
        /// Each SendInput captures this value at start and returns once it differs, so the
        /// increment in Stop cancels every task started before it.
        /// </summary>
        private volatile int cancellationIdx;
        /// <summary>
        /// True when the last started sequence was a down sequence; a release that cancels a
        /// running task uses it to decide whether the up sequence still has to be sent.
        /// </summary>
        private bool isDown;
        /// <summary>
        /// Environment.TickCount at the last press; both the hold time on release and the down
        /// delay are measured from it.
        /// </summary>
        private int downTime;

        /// <summary>
        /// Leaves the binding unbound with no nodes; the other constructors chain here first, so
        /// profile is set before BindInput calls SetDefaultBinding, which reads profile.id.
        /// </summary>
        public JoystickBinding(int sessionId, Profile profile)
        {
            this.SessionId = sessionId;
            this.profile = profile;
        }

        public JoystickBinding(int sessionId, Profile profile, SharpDX.DirectInput.JoystickOffset joyBinding,
            int val, InputSequence inputBinding) : this(sessionId, profile)
        {
            BindJoystick(joyBinding, val);
            // The given sequence goes in the inputUp slot with an empty inputDown, and the display
            // text is built from it.
            BindInput(new InputSequence(new List<KeyTime>()), inputBinding);
        }

        public JoystickBinding(int sessionId, Profile profile, SharpDX.DirectInput.JoystickOffset joyBinding,
            int val) : this(sessionId, profile)
        {
            BindJoystick(joyBinding, val);
        }

        public JoystickBinding(int sessionId, Profile profile, InputSequence inputBinding) : this(sessionId, profile)
        {
            BindInput(new InputSequence(new List<KeyTime>(0)), inputBinding);
        }

        /// <summary>
        /// val is the raw reading for this binding's offset; voice and unbound bindings return at
        /// once.
        /// </summary>
        public void Invoke(int val, long now)
        {
            if (IsVoiceBinding || !Bound)
            {
                return;
            }
            
            // Each control type reduces its reading to active or not: buttons by the pressed
            // value, and axes by dead zone and side. Anything else is treated as a POV hat, where
            // -1 is centered and a reading counts if it is within 4500 (45 degrees in hundredths)
            // of the bound angle, measured either way round the circle. For example, bound 0 and
            // reading 31500 gives 36000 - 31500 = 4500, which is active. At exactly 45 degrees two
            // adjacent directions are both active.
            if (IsButton(offset))
            {
                // A pressed DirectInput button reads 128 (0x80); any other value counts as
                // released.
                this.joystickBindingActive = val == 128;
            }
            else if (IsAxis(offset))
            {
                // Active when the reading is at least MainWindow.deadzone from the center and on
                // the bound side. For example, bound val 1 and reading 60000 is 27233 above
                // center, so it is active if the dead zone is at most that.
                this.joystickBindingActive = Math.Abs(val - short.MaxValue) >= MainWindow.deadzone && Math.Sign(val - short.MaxValue) == Math.Sign(this.val);
            }
            else
                this.joystickBindingActive = val != -1 && (Math.Abs(val - this.val) <= 4500 || 36000 - Math.Abs(val - this.val) <= 4500);
            
            // A sequence that is still running blocks a new start; the edges are still tracked
            // through isClosed.
            bool repeatDone = this.repeatTask == null || this.repeatTask.IsCompleted;
            
            // Release edge: elapsed is the hold time in ms, which picks the up step. The int
            // subtraction stays correct across the TickCount wraparound while the hold is shorter
            // than about 24.8 days.
            if (this.isClosed && !this.joystickBindingActive)
            {
                int elapsed = Environment.TickCount - downTime;
                if (repeatDone)
                    InvokeSequence(false, elapsed);
                else
                {
                    // A sequence is still running, so it is cancelled. The up sequence is then
                    // sent only if the cancelled one was a down sequence, so a release that
                    // interrupts an up sequence sends nothing more.
                    Stop();
                    if (this.isDown)
                        InvokeSequence(false, elapsed);
                }
            }
            else if (this.joystickBindingActive && !this.isClosed)
            {
                // Press edge: the time is stored even when no down sequence starts, so the next
                // release still measures its hold from this press.
                downTime = Environment.TickCount;
                if (repeatDone)
                    InvokeSequence(true, 0);
            }
            
            // Saved last, so the next call compares against this reading's state.
            this.isClosed = this.joystickBindingActive;
        }

        /// <summary>
        /// Runs the up path of the current node with zero elapsed time, so the first sendUp entry
        /// with a limit of 0 or more is chosen and the node index advances. Nothing happens while a
        /// sequence is running.
        /// </summary>
        public void Activate()
        {
            bool repeatDone = this.repeatTask == null || this.repeatTask.IsCompleted;
            
            if (repeatDone)
                InvokeSequence(false, 0);
        }

        /// <summary>
        /// Ends a running sequence from two sides: the repeat loop's condition fails, and the
        /// changed index makes pending waits return at their next check. A cancelled task returns
        /// without calling InvokeEnd.
        /// </summary>
        public void Stop()
        {
            this.repeatIndex = int.MaxValue;
            ++cancellationIdx;
        }

        /// <summary>
        /// Does nothing when there are no nodes. A down call uses the current node's sendDown. An
        /// up call advances the index first (with 3 nodes, index 2 wraps to 0) but still uses the
        /// node read before advancing.
        /// </summary>
        private void InvokeSequence(bool down, int elapsed)
        {
            if (this.toggleSequences == null || !this.toggleSequences.Any())
                return;
            ToggleNode toggleNode = this.toggleSequences[this.toggleSequenceIndex];
            if (!down)
            {
                ++this.toggleSequenceIndex;
                if (this.toggleSequenceIndex >= this.toggleSequences.Length)
                    this.toggleSequenceIndex = 0;
            }
            
            InputBinding inputBinding = null;
            if (down)
                inputBinding = toggleNode.sendDown;
            else
            {
                // Entries are checked in order, and the first whose limit in ms is at least the
                // hold time wins. With (200, A) then (1000, B), a 150 ms hold picks A, 500 picks
                // B, and 1500 picks nothing.
                foreach (Tuple<int, InputBinding> sendUp in toggleNode.sendUp)
                {
                    if (elapsed <= sendUp.Item1)
                    {
                        inputBinding = sendUp.Item2;
                        break;
                    }
                }
            }
            
            // InvokeStart runs for every chosen binding; with no keys to send, InvokeEnd follows
            // at once, and otherwise the SendInput task calls it when its loop finishes.
            if (inputBinding != null)
            {
                inputBinding.commands.InvokeStart();
                if (inputBinding.send.keys == null || !inputBinding.send.keys.Any())
                {
                    inputBinding.commands.InvokeEnd();
                }
                else
                {
                    this.isDown = down;
                    this.repeatIndex = 0;
                    // A down sequence with sendDownDelay above 0 waits first, and the delay counts
                    // from downTime, the moment of the press.
                    this.repeatTask = down && toggleNode.sendDownDelay > 0
                        ? SendInput(inputBinding, toggleNode.sendDownDelay)
                        : SendInput(inputBinding);
                }
            }
        }

        /// <summary>
        /// Polls every 10 ms until delay ms have passed since the press, and returns early if Stop
        /// runs meanwhile. It then replaces repeatTask with the sending task, so later checks
        /// follow that task rather than this finished wrapper.
        /// </summary>
        private async Task SendInput(InputBinding inputBinding, int delay)
        {
            int cancelationIdx = this.cancellationIdx;
            while (Environment.TickCount - this.downTime < delay)
            {
                await Task.Delay(10);
                if (cancelationIdx != this.cancellationIdx)
                    return;
            }

            this.repeatTask = this.SendInput(inputBinding);
        }

        /// <summary>
        /// Sends the whole key list once per pass while repeatIndex is below repeatCount, waiting
        /// each entry's time after sending it. With repeatCount 2, passes run at index 0 and 1,
        /// InvokeRepeat fires after each, and InvokeEnd follows. A repeatCount of 0 or less sends
        /// nothing and only calls InvokeEnd.
        /// </summary>
        private async Task SendInput(InputBinding inputBinding)
        {
            int cancelationIdx = this.cancellationIdx;
            while (this.repeatIndex < inputBinding.repeatCount)
            {
                if (inputBinding.send.keys == null || inputBinding.send.keys.Count == 0)
                    return;

                foreach (KeyTime key in inputBinding.send.keys)
                {
                    Keyboard.SendNow(MousePositioningFix(key.key));
                    await Task.Delay(key.time);
                    // Checked after every wait, so a Stop takes effect within one entry's delay.
                    if (cancelationIdx != this.cancellationIdx)
                        return;
                }

                if (this.repeatIndex >= inputBinding.repeatCount)
                    break;
                inputBinding.commands.InvokeRepeat();
                this.repeatIndex = this.repeatIndex + 1;
            }

            inputBinding.commands.InvokeEnd();
        }

        /// <summary>
        /// Changes only mouse entries with the MOVE flag on a preset binding: coordinates on the 0
        /// to 65535 scale relative to the primary screen are scaled and shifted onto targetMonitor.
        /// All other entries pass through unchanged.
        /// </summary>
        private Keyboard.INPUT MousePositioningFix(Keyboard.INPUT input)
        {
            if (input.type != (uint)Keyboard.INPUT_TYPE.INPUT_MOUSE)
                return input;
            
            if ((input.U.mi.dwFlags & Keyboard.MOUSEEVENTF.MOVE) != 0)
            {
                if (isPreset)
                {
                    var primaryWidth = SystemParameters.PrimaryScreenWidth;
                    var primaryHeight = SystemParameters.PrimaryScreenHeight;

                    // With a 1920-wide primary screen and a target at X 1920 with width 1280, dx
                    // 32767 scales to 21844; adding 1920 / 1920 * 65535 = 65535 gives 87379.
                    var xcoord = ((input.U.mi.dx / 65535.0) * (targetMonitor.Width / primaryWidth) * 65535.0);
                    var ycoord = ((input.U.mi.dy / 65535.0) * (targetMonitor.Height / primaryHeight) * 65535.0);

                    input.U.mi.dx = (int)xcoord + (int)((targetMonitor.X / SystemParameters.PrimaryScreenWidth) * 65535.0);
                    input.U.mi.dy = (int)ycoord + (int)((targetMonitor.Y / SystemParameters.PrimaryScreenHeight) * 65535.0);
                }

                return input;
            }

            return input;
        }

        /// <summary>
        /// Bindings of different kinds never match. Two buttons match on offset alone, two POVs on
        /// offset and rounded angle, and otherwise a match needs the same offset and stored side
        /// with b an axis. After BindVoice, two voice bindings both hold offset 0 and val -1, so
        /// they fall to the axis case and match.
        /// </summary>
        public static bool IsSameBinding(JoystickBinding a, JoystickBinding b) =>
            a.IsVoiceBinding == b.IsVoiceBinding
            // Then compare buttons:
            ?
            (IsButton(a.offset) && IsButton(b.offset)
                ? a.offset == b.offset
                :
                // Then PoVs:
                IsPOV(a.offset) && IsPOV(b.offset)
                    ? a.offset == b.offset && a.val == b.val
                    :
                    // Then axes:
                    IsAxis(b.offset) && a.offset == b.offset &&
                    a.val == b.val)
            : false;
        
        /// <summary>
        /// Buttons occupy offsets 0x30 to 0xAF, which is 128 consecutive one-byte slots.
        /// </summary>
        public static bool IsButton(SharpDX.DirectInput.JoystickOffset offset)
        {
            return (int)offset >= 0x30 && (int)offset <= 0xAF;
        }

        public static bool IsPOV(SharpDX.DirectInput.JoystickOffset offset)
        {
            switch (offset)
            {
                case SharpDX.DirectInput.JoystickOffset.PointOfViewControllers0:
                case SharpDX.DirectInput.JoystickOffset.PointOfViewControllers1:
                case SharpDX.DirectInput.JoystickOffset.PointOfViewControllers2:
                case SharpDX.DirectInput.JoystickOffset.PointOfViewControllers3:   
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Everything that is neither a button nor a POV counts as an axis, including offsets such
        /// as sliders.
        /// </summary>
        public static bool IsAxis(SharpDX.DirectInput.JoystickOffset offset) =>
            !JoystickBinding.IsButton(offset) && !JoystickBinding.IsPOV(offset);

        public void UnbindJoystick()
        {
            this.Bound = false;
            // The text goes through the application dispatcher; with no current Application the
            // text is left as it was, while Bound is still cleared.
            Application.Current?.Dispatcher?.Invoke(
                () => { return this.JoystickBindingText = StringTable.GetString85(); });
        }

        /// <summary>
        /// Normalizes val before storing it, so that Invoke and IsSameBinding compare like values.
        /// A POV angle is rounded down to a multiple of 9000 (13500 becomes 9000). An axis reading
        /// becomes its side of center, -1, 0 or 1 (60000 becomes 1).
        /// </summary>
        public void BindJoystick(SharpDX.DirectInput.JoystickOffset joyBinding, int val)
        {
            this.Bound = true;
            IsVoiceBinding = false;
            offset = joyBinding;
            if (IsPOV(joyBinding))
                val = val / 9000 * 9000;
            if (IsAxis(joyBinding))
                val = Math.Sign(val - AXIS_CENTER);
            this.val = val;
            var command = GetCommand(offset, val);
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => { return this.JoystickBindingText = command; });
        }

        /// <summary>
        /// Invoke returns early for voice bindings, so within this class their sequences start only
        /// through Activate.
        /// </summary>
        public void BindVoice()
        {
            Bound = true;
            IsVoiceBinding = true;
            offset = 0;
            val = -1;
        }

        /// <summary>
        /// Stops a running sequence before dropping the nodes, and resets the index so that a new
        /// array is not read at a stale position.
        /// </summary>
        public void UnbindInput()
        {
            Stop();
            toggleSequences = new ToggleNode[0];
            toggleSequenceIndex = 0;
            
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => { return this.KBMBindingText = StringTable.GetString85(); });
        }

        public void BindInput(InputSequence inputDown, InputSequence inputUp, string bindingText = null)
        {
            // Unbinding first cancels any running sequence from the old nodes.
            UnbindInput();
            toggleSequences = new[] {new ToggleNode(inputDown, inputUp)};

            // Must follow the assignment, so that the new nodes' commands are the ones registered.
            SetDefaultBinding();

            var isBindingTextEmpty = string.IsNullOrEmpty(bindingText);
            // A null or empty bindingText falls back to text built from inputUp.
            var command = isBindingTextEmpty ? GetInputString(inputUp) : bindingText;
            
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => { return this.KBMBindingText = command; });
        }

        public void BindInput(ToggleNode[] toggleSequence, string bindingText = null)
        {
            UnbindInput();
            toggleSequences = toggleSequence;

            SetDefaultBinding();

            // Only null falls back to the default text here; an empty string is used as given.
            var command = bindingText == null ? StringTable.GetString85() : bindingText;
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => { return this.KBMBindingText = command; });
        }

        /// <summary>
        /// Registers profile.id and this binding's id on the commands of every down step and every
        /// up step, skipping null entries. Because it reads profile.id, profile must be set
        /// whenever nodes are present.
        /// </summary>
        private void SetDefaultBinding()
        {
            if (toggleSequences == null)
                return;

            foreach (var node in toggleSequences)
            {
                if(node.sendDown != null)
                    node.sendDown.commands.SetDefaultBinding(profile.id, this.id);
                if (node.sendUp != null)
                    foreach (var step in node.sendUp)
                    {
                        if(step.Item2 != null)
                            step.Item2.commands.SetDefaultBinding(profile.id, this.id);
                    }
            }
        }

        /// <summary>
        /// The scan-code checks accept the generic, left and right forms of each modifier.
        /// </summary>
        public static bool IsControl(Keyboard.ScanCodeShort s)
        {
            return s == Keyboard.ScanCodeShort.CONTROL || s == Keyboard.ScanCodeShort.LCONTROL || s == Keyboard.ScanCodeShort.RCONTROL;
        }

        public static bool IsAlt(Keyboard.ScanCodeShort s)
        {
            return s == Keyboard.ScanCodeShort.MENU || s == Keyboard.ScanCodeShort.LMENU || s == Keyboard.ScanCodeShort.RMENU;
        }
        
        /// <summary>
        /// Virtual-key form of the Alt check, used where only a virtual-key code is at hand.
        /// </summary>
        public static bool IsAlt(Keyboard.VirtualKeyShort s)
        {
            switch (s)
            {
                case Keyboard.VirtualKeyShort.MENU:
                case Keyboard.VirtualKeyShort.LMENU:
                case Keyboard.VirtualKeyShort.RMENU:
                    return true;
            }

            return false;
        }
        
        public static bool IsShift(Keyboard.ScanCodeShort s)
        {
            return s == Keyboard.ScanCodeShort.SHIFT || s == Keyboard.ScanCodeShort.LSHIFT || s == Keyboard.ScanCodeShort.RSHIFT;
        }
        
        public static bool IsModifierKey(Keyboard.ScanCodeShort s)
        {
            return IsControl(s) || IsAlt(s) || IsShift(s);
        }

        /// <param name="s">an input flags to be checked if they are an arrow.</param>
        public static bool IsArrowKey(Keyboard.VirtualKeyShort s)
        {
            switch (s)
            {
                case Keyboard.VirtualKeyShort.LEFT:
                case Keyboard.VirtualKeyShort.RIGHT:
                case Keyboard.VirtualKeyShort.UP:
                case Keyboard.VirtualKeyShort.DOWN:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only keyboard entries qualify; mouse and other entries are neither down nor up.
        /// </summary>
        public static bool IsKeydown(Keyboard.INPUT key) =>
            key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD && (key.U.ki.dwFlags & Keyboard.KEYEVENTF.KEYUP) == 0;

        public static bool IsKeyup(Keyboard.INPUT key) =>
            key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD && (key.U.ki.dwFlags & Keyboard.KEYEVENTF.KEYUP) != 0;

        /// <summary>
        /// Codes are read as signed 16-bit values, so a code with the high bit set counts as
        /// absent, just as 0 does.
        /// </summary>
        public static bool IsVK(Keyboard.INPUT key) =>
            key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD && (short)key.U.ki.wVk > 0;

        public static bool IsScan(Keyboard.INPUT key) =>
            key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD && (short)key.U.ki.wScan > 0;

        /// <summary>
        /// Any keyboard entry gives the key text, with a fixed prefix when mouse entries are mixed
        /// in. A sequence without keyboard entries, such as a mouse-only one, gets a single fixed
        /// string instead.
        /// </summary>
        public static string GetInputString(InputSequence input)
        {
            if (input.keys == null || input.keys.Count == 0)
                return StringTable.GetString85();
            
            bool isKey = input.keys.Any(x => x.key.type == (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD);
            
            if (isKey)
            {
                bool isMouse = input.keys.Any(x => x.key.type == (uint)Keyboard.INPUT_TYPE.INPUT_MOUSE);
                return isMouse ? StringTable.GetString89() + JoystickBinding.GetSequenceString(input) : JoystickBinding.GetSequenceString(input);
            }

            return StringTable.GetString90();
        }

        public static string GetCommand(SharpDX.DirectInput.JoystickOffset offset, int val)
        {
            if (IsButton(offset))
            {
                // The button number is the distance from Buttons0, so offset 0x32 gives 2.
                return string.Format(StringTable.GetString91(), offset - SharpDX.DirectInput.JoystickOffset.Buttons0);
            }

            if (IsPOV(offset))
            {
                // The first hat gets no index suffix. Later hats are numbered from their offset,
                // which steps by 4 from 32, so the second hat at 36 gives (36 - 28) / 4 = 2. The
                // angle name comes from val / 9000, which BindJoystick has already rounded.
                return StringTable.GetString92() + (offset == SharpDX.DirectInput.JoystickOffset.PointOfViewControllers0
                           ? StringTable.GetString85()
                           : string.Format(StringTable.GetString93(), ((int)offset - 28) / 4)) + POV_ANGLES[val / 9000];
            }

            // X, Y, RotationX and RotationY each have their own text for each side; val 0 counts
            // as the non-negative side.
            if (offset == SharpDX.DirectInput.JoystickOffset.X && val < 0)
            {
                return string.Format(StringTable.GetString94(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.X && val >= 0)
            {
                return string.Format(StringTable.GetString95(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.Y && val < 0)
            {
                return string.Format(StringTable.GetString96(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.Y && val >= 0)
            {
                return string.Format(StringTable.GetString97(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.RotationX && val < 0)
            {
                return string.Format(StringTable.GetString98(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.RotationX && val >= 0)
            {
                return string.Format(StringTable.GetString99(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.RotationY && val < 0)
            {
                return string.Format(StringTable.GetString100(), offset);
            }

            if (offset == SharpDX.DirectInput.JoystickOffset.RotationY && val >= 0)
            {
                return string.Format(StringTable.GetString101(), offset);
            }

            // Every other axis shares one format, filled with a side word chosen by the sign and
            // with the offset name.
            return string.Format(StringTable.GetString102(), val < 0 ? StringTable.GetString104() : StringTable.GetString103(), offset);
        }

        /// <summary>
        /// Walks keyboard entries in order, tracking which modifiers are held. A non-modifier key
        /// is rendered with the held modifiers in front. A modifier released while its lone flag is
        /// still set, meaning no key was rendered while it was held, is rendered on its own. Ctrl
        /// down, C down, C up, Ctrl up yields one entry for Ctrl with C, while Ctrl down, Ctrl up
        /// yields an entry for Ctrl alone.
        /// </summary>
        public static string GetSequenceString(InputSequence input)
        {
            string ret = StringTable.GetString85();
            
            bool ctrl = false;
            bool alt = false;
            bool shift = false;
            bool loneAlt = false;
            bool loneCtrl = false;
            bool loneShift = false;

            // When every entry is a key release, releases of ordinary keys are rendered too, so a
            // list of only releases still produces text; any non-keyboard entry makes this false.
            bool isModifierOnly = input.keys.All(x => IsKeyup(x.key));

            for (int index = 0; index < input.keys.Count; index++)
            {
                var key = input.keys[index].key;

                if (key.type != (uint)Keyboard.INPUT_TYPE.INPUT_KEYBOARD)
                    continue;

                // Modifiers are recognised by scan code only; a modifier given only as a
                // virtual-key code falls to the ordinary-key branch.
                if (IsAlt(key.U.ki.wScan))
                {
                    if (IsKeydown(key))
                    {
                        alt = true;
                        loneAlt = true;
                        continue;
                    }

                    if(loneAlt)
                        AddKeyString(ref ret, StringTable.GetString85(), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
           
                    alt = false;
                }
                else if (IsControl(key.U.ki.wScan))
                {
                    if (IsKeydown(key))
                    {
                        ctrl = true;
                        loneCtrl = true;
                    }
                    else
                    {
                        if (loneCtrl)
                            AddKeyString(ref ret, StringTable.GetString85(), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
                        ctrl = false;
                    }
                }
                else if (IsShift(key.U.ki.wScan))
                {
                    if (IsKeydown(key))
                    {
                        shift = true;
                        loneShift = true;
                    }
                    else
                    {
                        if (loneShift)
                            AddKeyString(ref ret, StringTable.GetString85(), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
                        shift = false;
                    }
                }
                else if (isModifierOnly || IsKeydown(key))
                {
                    // The virtual-key code is preferred; the scan code is used only when no
                    // virtual-key code is set.
                    if ((short) key.U.ki.wVk > 0)
                        AddKeyString(ref ret, Keyboard.VKToString(key.U.ki.wVk), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
                    else if ((short) key.U.ki.wScan > 0)
                        AddKeyString(ref ret, Keyboard.ScanToString(key.U.ki.wScan), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
                }
            }
            
            // A modifier still held at the end, with no text produced yet, is rendered on its own;
            // a lone Ctrl down is one example.
            if (ret.Length == 0 && (ctrl || alt || shift))
                AddKeyString(ref ret, StringTable.GetString85(), ctrl, alt, shift, ref loneAlt, ref loneCtrl, ref loneShift);
            
            // Drops the trailing separator and spaces left by the last AddKeyString.
            return ret.TrimEnd(' ', ',');
        }

        /// <summary>
        /// The mouse flags of every entry are read whatever its type, and one entry can add several
        /// labels. XDOWN picks one label for XBUTTON1 and the other for any other button. A wheel
        /// entry adds a label whose direction follows the sign of mouseData, with 0 counting as the
        /// non-negative side.
        /// </summary>
        public static string GetMouseClickString(List<Keyboard.INPUT> input)
        {
            string ret = StringTable.GetString85();
            foreach (var key in input)
            {
                if (key.U.mi.dwFlags.HasFlag(Keyboard.MOUSEEVENTF.LEFTDOWN))
                    ret += StringTable.GetString105();
                if (key.U.mi.dwFlags.HasFlag(Keyboard.MOUSEEVENTF.RIGHTDOWN))
                    ret += StringTable.GetString106();
                if (key.U.mi.dwFlags.HasFlag(Keyboard.MOUSEEVENTF.MIDDLEDOWN))
                    ret += StringTable.GetString107();
                if (key.U.mi.dwFlags.HasFlag(Keyboard.MOUSEEVENTF.XDOWN))
                    ret += key.U.mi.mouseData == Keyboard.MouseEventDataXButtons.XBUTTON1
                        ? StringTable.GetString109()
                        : StringTable.GetString108();
                if (!key.U.mi.dwFlags.HasFlag(Keyboard.MOUSEEVENTF.WHEEL))
                    continue;
                
                ret = ret + StringTable.GetString110() + ((int)key.U.mi.mouseData >= 0 ? StringTable.GetString112() : StringTable.GetString111()) + StringTable.GetString113();
            }
            
            return ret;
        }

        /// <summary>
        /// Clears all lone flags, because a key is now rendered with the held modifiers, so none of
        /// them was pressed alone. It builds the modifier texts and then the key, trims trailing
        /// spaces and '+' so that a modifier-only entry has no dangling '+', and appends the
        /// separator.
        /// </summary>
        protected static void AddKeyString(ref string ret, string keyString, bool ctrl, bool alt, bool shift,
            ref bool loneAlt, ref bool loneCtrl, ref bool loneShift)
        {
            loneAlt = false;
            loneShift = false;
            loneCtrl = false;
            
            ret = ret + ((ctrl ? StringTable.GetString114() : StringTable.GetString85()) + (alt ? StringTable.GetString115() : StringTable.GetString85()) +
                         (shift ? StringTable.GetString116() : StringTable.GetString85()) + keyString).TrimEnd(' ', '+') + StringTable.GetString117();
        }
        
        /// <summary>
        /// Pass through an input sequence and trim through the keycodes that don't have their matching keycode upstate (key is not released.)
        /// </summary>
        /// <param name="input">Input collection of keyboard input, presumably a collection of unique key codes (each being a value of wVK or wscan)</param>
        /// <returns>return the same input collection with the result of trimming through the keycodes and pushing away the keyup codes of keys that dont have their keydown code upstate.</returns>
        protected static List<Keyboard.INPUT> TrimKeyup(List<Keyboard.INPUT> input)
        {
            // Walks the list in place and remembers each key seen pressed, by virtual-key code or,
            // failing that, by scan code. A release whose codes were both not seen earlier is
            // removed, and the index steps back so the next entry is not skipped. For example, [A
            // up, A down, A up] becomes [A down, A up]. Non-keyboard entries are kept, and the
            // passed list itself is changed and returned.
            List<Keyboard.VirtualKeyShort> existing = new List<Keyboard.VirtualKeyShort>();
            List<Keyboard.ScanCodeShort> existingScans = new List<Keyboard.ScanCodeShort>();
            for (int index = 0; index < input.Count; ++index)
            {
                if (IsKeyup(input[index]))
                {
                    if (!existing.Contains(input[index].U.ki.wVk) &&
                        !existingScans.Contains(input[index].U.ki.wScan))
                    {
                        input.RemoveAt(index);
                        --index;
                    }
                }
                else if (IsVK(input[index]) && !existing.Contains(input[index].U.ki.wVk))
                    existing.Add(input[index].U.ki.wVk);
                else if (IsScan(input[index]) && !existingScans.Contains(input[index].U.ki.wScan))
                    existingScans.Add(input[index].U.ki.wScan);
            }

            return input;
        }
    }
}
