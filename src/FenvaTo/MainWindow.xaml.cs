/*
 * Maps the buttons and axes of a DirectInput game controller to keyboard and mouse input stored in
 * profiles, and records that input from global hooks. The constructor wires KListener, fills the
 * preset menu, loads profiles without awaiting, and starts PollLoop. Every 16 ms PollLoop
 * dispatches PollJoystick to the UI thread, but only once the previous poll has finished. Each
 * buffered controller update either completes a pending joystick capture or goes to InvokeBindings
 * for the SelectedProfile. The recordState field is the switch shared by the hook handlers, the
 * poll step and the button handlers. StartRecordInput and StopRecordInput bracket input capture
 * into keyboardHistory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using FenvaTo.Models;
using FenvaTo.Views;
using SharpDX.DirectInput;
using Localization;
using static FenvaTo.Models.Keyboard;

using FormsScreen = System.Windows.Forms.Screen;
using KeysVK = System.Windows.Forms.Keys;
using Keyboard = FenvaTo.Models.Keyboard;
using InputBinding = FenvaTo.Models.InputBinding;
using Key = System.Windows.Input.Key;

namespace FenvaTo
{
public partial class MainWindow : Window
{
    /// <summary>
    /// Static handle to the window, set as the first step of the constructor so that anything
    /// reached from there can already use it.
    /// </summary>
    public static MainWindow main;
    public static int deadzone = 2500;
    /// <summary>
    /// Minimum number of milliseconds between two recorded mouse moves. OnMouseMove drops any move
    /// that comes sooner, and the dropped move's dx and dy are not added to the next one.
    /// </summary>
    public static int mouseRecordDelay = 8;
    /// <summary>
    /// Milliseconds between controller searches while no device is open. PollJoystick compares it
    /// with initDirectInputLastInterval.
    /// </summary>
    public static int initDirectInputInterval = 3000;
    /// <summary>
    /// Global hook source whose key and mouse events the constructor routes to the On* handlers
    /// below. Key handlers set their ref handled flag to true for keys they consume.
    /// </summary>
    public KeyboardHook KListener = new KeyboardHook();

    /// <summary>
    /// Disposed in OnWindowClosing together with the controller objects.
    /// </summary>
    public HttpClient http = new HttpClient();

    /// <summary>
    /// The default value here is one collection object, shared by every MainWindow instance as WPF
    /// metadata defaults are. It holds three empty profiles. GetProfileSessionId starts from a zero
    /// counter, so these get session ids 1, 2 and 3, and profiles created later get 4 and up.
    /// LoadProfiles replaces the whole collection when a file is read.
    /// </summary>
    public static readonly DependencyProperty ProfilesProperty = DependencyProperty.Register(StringTable.GetString56(), typeof(ObservableCollection<Profile>), typeof(MainWindow), new PropertyMetadata(new ObservableCollection<Profile>() 
    {
        new Profile(GetProfileSessionId())
        {
            Name = StringTable.GetString57(),
            Bindings = new ObservableCollection<JoystickBinding>()
        },
        new Profile(GetProfileSessionId())
        {
            Name = StringTable.GetString58(),
            Bindings = new ObservableCollection<JoystickBinding>()
        },
        new Profile(GetProfileSessionId())
        {
            Name = StringTable.GetString59(),
            Bindings = new ObservableCollection<JoystickBinding>()
        }
    }));

    /// <summary>
    /// Because LoadProfiles assigns a new collection, code that needs the current profiles should
    /// read this property each time rather than keep an earlier collection.
    /// </summary>
    public ObservableCollection<Profile> Profiles
    {
        get => (ObservableCollection<Profile>)GetValue(ProfilesProperty);
        set => SetValue(ProfilesProperty, value);
    }

    /// <summary>
    /// The change callback clears SelectedBinding whenever the selected profile becomes null, so a
    /// binding is never left selected without its profile.
    /// </summary>
    public static readonly DependencyProperty SelectedProfileProperty = DependencyProperty.Register(StringTable.GetString60(), typeof(Profile), typeof(MainWindow), new PropertyMetadata(new PropertyChangedCallback(MainWindow.OnSelectedProfileChanged)));

    public Profile SelectedProfile
    {
        get => (Profile)GetValue(SelectedProfileProperty);
        set => SetValue(SelectedProfileProperty, value);
    }

    public static readonly DependencyProperty DefaultProfileProperty = DependencyProperty.Register(StringTable.GetString61(), typeof(Profile), typeof(MainWindow));

    public Profile DefaultProfile
    {
        get => (Profile)GetValue(DefaultProfileProperty);
        set => SetValue(DefaultProfileProperty, value);
    }

    public static readonly DependencyProperty SelectedBindingProperty = DependencyProperty.Register(StringTable.GetString62(), typeof(JoystickBinding), typeof(MainWindow));

    public JoystickBinding SelectedBinding
    {
        get => (JoystickBinding)GetValue(SelectedBindingProperty);
        set => SetValue(SelectedBindingProperty, value);
    }

    public static DependencyProperty AppFontSizeProperty = DependencyProperty.Register(StringTable.GetString63(), typeof(double), typeof(MainWindow), new PropertyMetadata(16d));

    public double AppFontSize
    {
        get => (double)GetValue(AppFontSizeProperty);
        set => SetValue(AppFontSizeProperty, value);
    }

    public static readonly DependencyProperty ShowIdsProperty = DependencyProperty.Register(StringTable.GetString64(), typeof(bool), typeof(MainWindow), new PropertyMetadata(true));

    public bool ShowIds
    {
        get => (bool)GetValue(ShowIdsProperty);
        set => SetValue(ShowIdsProperty, value);
    }

    /// <summary>
    /// Pairs a screen with the display name shown in the monitor picker. The name is a dependency
    /// property so the picker can bind to it.
    /// </summary>
    public class Monitor : DependencyObject
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(StringTable.GetString86(), typeof(string), typeof(Monitor));

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public FormsScreen screen;

        /// <summary>
        /// The primary screen gets a fixed name, and the other screens are numbered in enumeration
        /// order starting at 2. The counter advances only after a non-primary screen. For example,
        /// the order [secondary, primary, secondary] yields the names Format(…, 2), the primary
        /// name, and Format(…, 3).
        /// </summary>
        public static List<Monitor> FromScreens(FormsScreen[] screens)
        {
            var output = new List<Monitor>(screens.Length);

            int screenIndex = 2;
            foreach (var screen in screens)
            {
                output.Add(new Monitor()
                {
                    Name = screen.Primary ? StringTable.GetString285() : String.Format(StringTable.GetString284(), screenIndex),
                    screen = screen
                });

                if (!screen.Primary)
                {
                    screenIndex++;
                }
            }
            return output;
        }
    }

    /// <summary>
    /// Unlike the other properties, this one is registered under a literal name. Its callback
    /// pushes the chosen screen's bounds into the static JoystickBinding.targetMonitor.
    /// </summary>
    public static readonly DependencyProperty TargetMonitorProperty = DependencyProperty.Register("TargetMonitor", typeof(Monitor), typeof(MainWindow), new PropertyMetadata(new PropertyChangedCallback(MainWindow.OnTargetMonitorChanged)));

    public Monitor TargetMonitor
    {
        get => (Monitor)GetValue(TargetMonitorProperty);
        set => SetValue(TargetMonitorProperty, value);
    }

    /// <summary>
    /// Built once, when the window is constructed, from the screens present at that moment.
    /// </summary>
    public List<Monitor> Monitors { get; } = Monitor.FromScreens(FormsScreen.AllScreens);

    /// <summary>
    /// Writes to a static field, so the last monitor chosen on any window applies to every binding.
    /// It expects NewValue to be a Monitor; a null value would throw here.
    /// </summary>
    private static void OnTargetMonitorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        JoystickBinding.targetMonitor = (e.NewValue as Monitor).screen.Bounds;
    }

    /// <summary>
    /// Only the transition to no profile is handled. Switching between two profiles leaves
    /// SelectedBinding untouched.
    /// </summary>
    private static void OnSelectedProfileChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        Profile profile = e.NewValue as Profile;
        MainWindow window = target as MainWindow;
        if (window != null && profile == null)
        {
            window.SelectedBinding = null;
        }
    }

    /// <summary>
    /// Counters behind the run-local session ids, kept separate from the Guid ids that the lookups
    /// below also search by. Interlocked.Increment keeps each id unique across threads, and the
    /// first id handed out is 1.
    /// </summary>
    private static int sessionIdBinding;
    private static int sessionIdBindingProfile;

    public static int GetBindingSessionId() => Interlocked.Increment(ref sessionIdBinding);

    public static int GetProfileSessionId() => Interlocked.Increment(ref sessionIdBindingProfile);

    /// <summary>
    /// Linear search. It returns null when no profile carries the id.
    /// </summary>
    public Profile GetProfileWithSessionId(int id) => Profiles.FirstOrDefault(h => h.SessionId == id);

    /// <summary>
    /// Walks profiles in collection order and then each profile's bindings. It returns the first
    /// binding whose session id matches, or null when none does.
    /// </summary>
    public JoystickBinding GetBindingWithSessionId(int id)
    {
        foreach (var profile in Profiles)
        {
            foreach (var binding in profile.Bindings)
            {
                if (binding.SessionId == id)
                {
                    return binding;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same as GetProfileWithSessionId, but it matches the Guid id field instead of the session id.
    /// </summary>
    public Profile GetProfileWithId(Guid id) => Profiles.FirstOrDefault(h => h.id == id);

    /// <summary>
    /// Same search order as GetBindingWithSessionId, matching on the Guid id. It returns null when
    /// there is no match.
    /// </summary>
    public JoystickBinding GetBindingWithId(Guid id)
    {
        foreach (var profile in Profiles)
        {
            foreach (var binding in profile.Bindings)
            {
                if (binding.id == id)
                {
                    return binding;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Checks every direct child's Name first and only then descends, depth first, into each child
    /// in order. A match one level down therefore wins over a deeper match under an earlier
    /// sibling. Children that are not FrameworkElements are never matched but are still searched.
    /// </summary>
    private FrameworkElement GetChildByName(DependencyObject parent, string name)
    {
        int count = VisualTreeHelper.GetChildrenCount(parent);

        //By Name
        for (int i = 0;i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
            if (child?.Name == name) 
                return child;
        }

        //Recursively
        for (int i = 0; i < count; i++)
        {
            var dependency = VisualTreeHelper.GetChild(parent, i);
            if (dependency != null)
            {
                var output = GetChildByName(dependency, name);
                if (output != null)
                    return output;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs the function synchronously on the application dispatcher and returns its result. When
    /// there is no Application or dispatcher, for example during shutdown, it returns default(T)
    /// without running the function.
    /// </summary>
    public static T Dispatch<T>(Func<T> action)
    {
        if (Application.Current?.Dispatcher != null)
        {
            return Application.Current.Dispatcher.Invoke(action);
        }
        return default(T);
    }

    /// <summary>
    /// Action form of Dispatch. It does nothing when there is no Application or dispatcher.
    /// </summary>
    public static void Dispatch(Action action) => Application.Current?.Dispatcher?.Invoke(action);

    /// <summary>
    /// Looks the key up in the window's own resources. A value of another type throws
    /// InvalidCastException.
    /// </summary>
    private T GetResource<T>(string key)
    {
        return (T)Resources[key];
    }

    /// <summary>
    /// Order matters here. The hook handlers are attached before InitializeComponent. TargetMonitor
    /// and Init_keyboardMenu come after it, because they need the loaded XAML and resources. The
    /// poll loop starts last, once a first CreateJoystick attempt has been made.
    /// </summary>
    public MainWindow()
    {
        MainWindow.main = this;

        AdditionalCommand.Initialize();

        // Directory of the running executable. LoadProfiles and SaveProfiles build the profile
        // file path from it.
        appPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        KListener.KeyDown += new KeyboardHook.HookEventHandler(this.OnKeyDown);
        KListener.KeyUp += new KeyboardHook.HookEventHandler(this.OnKeyUp);
        KListener.MouseDown += new KeyboardHook.MouseHookEventHandler(this.OnMouseDown);
        KListener.MouseUp += new KeyboardHook.MouseHookEventHandler(this.OnMouseUp);
        KListener.MouseWheel += new Action<object, int, int, int>(this.OnMouseWheel);
        KListener.MouseMove += new Action<object, int, int>(this.OnMouseMove);
        InitializeComponent();
        // Setting this fires OnTargetMonitorChanged, which seeds JoystickBinding.targetMonitor.
        // First throws if no screen reports Primary.
        TargetMonitor = Monitors.First(monitor => monitor.screen.Primary);
        Init_keyboardMenu();
        // Not awaited, so the window can show the default profiles until the file has been read.
        // LoadProfiles swallows its own errors.
        _ = LoadProfiles();
        CreateJoystick();
        // PollLoop never returns. Its task is kept in App.mainLoop.
        App.mainLoop = Task.Run(PollLoop);
    }

    /// <summary>
    /// Starting one full interval in the past makes the first "interval elapsed" check pass at
    /// once, so a controller search happens on the first poll, whatever the uptime.
    /// </summary>
    int initDirectInputLastInterval = Environment.TickCount - initDirectInputInterval;

    /// <summary>
    /// The most recent PollJoystick task. PollLoop starts a new poll only when this is null or
    /// completed, so polls never overlap.
    /// </summary>
    Task pollTask;

    /// <summary>
    /// True when recording was started by the Alt+R release. In that case keyboardHistory begins
    /// with the synthetic Alt press that TryCancelAlt may strip.
    /// </summary>
    bool hotkeyStarted = false;

    /// <summary>
    /// Set when recording is stopped by the Alt+R press. It tells TryCancelAlt to deal with the Alt
    /// still held at the end of the history.
    /// </summary>
    bool activateOnKeydown = false;
    /// <summary>
    /// Scan code of the most recent Alt key pressed. OnKeyUp uses it as the first entry of a
    /// hotkey-started recording.
    /// </summary>
    ScanCodeShort altState;
    /// <summary>
    /// After Alt+R stops a recording, the R release that follows must not start a new one. This
    /// flag swallows exactly that one release.
    /// </summary>
    bool ignoreHotkeyRelease = false;
    bool recordKeyboard;
    bool recordMouse;
    bool recordMouseMove;
    /// <summary>
    /// These start far in the past. The first recorded event therefore gets a very large interval,
    /// because it is measured from this value.
    /// </summary>
    int lastKeyboardTick = -2 << 28;
    /// <summary>
    /// Used only to throttle mouse moves. Intervals for every event kind are measured from
    /// lastKeyboardTick, so keys, clicks, wheel steps and moves share one timeline.
    /// </summary>
    int lastMouseTick = -2 << 28;
    /// <summary>
    /// The sequence being recorded, with each entry holding its interval from the previous event.
    /// StartRecordInput replaces it with an empty one.
    /// </summary>
    InputSequence keyboardHistory = new InputSequence(new List<KeyTime>());
    /// <summary>
    /// The profile being renamed. It is captured when the name box opens, so the rename lands on
    /// that profile even if the selection changes meanwhile.
    /// </summary>
    Profile editingProfile;
    /// <summary>
    /// The hook handlers, PollJoystick and the button handlers all read and write this. The
    /// volatile modifier makes each read see the latest write, including in OnBindButtonClick's
    /// wait loop.
    /// </summary>
    volatile RecordingState recordState = RecordingState.None;
    /// <summary>
    /// Set when a second click on the bind button cancels a joystick capture, so the waiting
    /// OnBindButtonClick call skips SetBinding.
    /// </summary>
    bool recordStart = false;
    /// <summary>
    /// The controller update captured by PollJoystick for a pending joystick bind.
    /// </summary>
    private JoystickUpdate joystickBuffer;
    /// <summary>
    /// When set, releasing Alt+R starts recording even while another application is in the
    /// foreground.
    /// </summary>
    private volatile bool recordOverride = false;

    void TryCancelAlt()
    {
        // Part one runs only for hotkey-started recordings, whose first entry is the synthetic Alt
        // press. It looks for the matching Alt release. If no keyboard entry lies between the two,
        // both are removed: [Alt↓, click↓, click↑, Alt↑] becomes [click↓, click↑], while [Alt↓,
        // A↓, A↑, Alt↑] stays as Alt+A. With no matching release, j equals Count and only the
        // first entry goes.
        if(this.hotkeyStarted)
        {
            ScanCodeShort startAlt = keyboardHistory.keys[0].key.U.ki.wScan;
            if (JoystickBinding.IsKeydown(keyboardHistory.keys[0].key) && JoystickBinding.IsAlt(startAlt))
            {
                bool containedKeyboard = false;
                int j = 1;
                for (; j < keyboardHistory.keys.Count; j++)
                {
                    if (JoystickBinding.IsKeyup(keyboardHistory.keys[j].key) && keyboardHistory.keys[j].key.U.ki.wScan == startAlt)
                    {
                        break;
                    }
                    if (keyboardHistory.keys[j].key.type == (uint)INPUT_TYPE.INPUT_KEYBOARD)
                    {
                        containedKeyboard = true;
                    }
                }

                if (!containedKeyboard)
                {
                    if (j < keyboardHistory.keys.Count)
                    {
                        keyboardHistory.keys.RemoveAt(j);
                    }
                    keyboardHistory.keys.RemoveAt(0);
                }
            }
        }

        // Part two applies only when the Alt+R press ended the recording. There, the Alt of the
        // stop hotkey was recorded but R was not.
        if (!this.activateOnKeydown || keyboardHistory.keys.Count == 0)
        {
            return;
        }

        int i = keyboardHistory.keys.Count-1;

        // A trailing Alt press is the stop hotkey's own Alt, so it is dropped and nothing else is
        // checked.
        if(JoystickBinding.IsAlt(keyboardHistory.keys[i].key.U.ki.wScan) && JoystickBinding.IsKeydown(keyboardHistory.keys[i].key))
        {
            keyboardHistory.keys.RemoveAt(i);
            return;
        }

        // LBUTTON acts as the "no Alt found" marker. The backward scan stops at the most recent
        // Alt entry and notes whether any keyboard entry came after it.
        ScanCodeShort pressedAlt = ScanCodeShort.LBUTTON;// 0
        bool containedInput = false;
        int altIndex = -1;
        for (int j = i; j >= 0; j--)
        {
            if (JoystickBinding.IsAlt(keyboardHistory.keys[j].key.U.ki.wScan))
            {
                altIndex = j;
                pressedAlt = keyboardHistory.keys[j].key.U.ki.wScan;
                break;
            }
            if (keyboardHistory.keys[j].key.type == (uint)INPUT_TYPE.INPUT_KEYBOARD)
            {
                containedInput = true;
            }
        }
        // Only an Alt that is still down at the end needs handling. If keyboard input followed it,
        // a release is appended 10 ms later so playback does not leave Alt held; otherwise the
        // lone Alt press is removed.
        if (pressedAlt != ScanCodeShort.LBUTTON && JoystickBinding.IsKeydown(keyboardHistory.keys[altIndex].key))
        {
            if(containedInput)
            {
                //add release alt message
                keyboardHistory.Add(Keyboard.Input(pressedAlt, false), 10); 
            }else
            {
                // remove script "alt"
                keyboardHistory.keys.RemoveAt(altIndex);
            }
        }
    }

    /// <summary>
    /// True only for the R key with the Alt modifier held. This is the record hotkey.
    /// </summary>
    bool KeyboardFilter(HookEventArgs e)
    {
        // alt+R
        return e.Key == KeysVK.R && e.Alt;
    }

    /// <summary>
    /// Runs for every global key press. Alt+R is swallowed while this application is in front,
    /// whether or not recording is on. During input recording, Alt+R stops the recording and any
    /// other key is recorded when keyboard recording is enabled.
    /// </summary>
    void OnKeyDown(object sender, HookEventArgs e, ref bool handled)
    {
        // Tracked before the recording check, so the value is ready when the Alt+R release starts
        // a recording.
        if (JoystickBinding.IsAlt((VirtualKeyShort)e.Key))
        {
            altState = Keyboard.vk_to_scan[(VirtualKeyShort)e.Key];
        }
        bool appActivated = ApplicationIsActivated();
        if (KeyboardFilter(e) && appActivated)
        {
            handled = true;
        }
        if (recordState != RecordingState.Input)
        {
            return;
        }
        if (KeyboardFilter(e))
        {
            // alt+r
            if(appActivated)
            {
                handled = true;
            }
            // The R release of this same hotkey would otherwise restart recording in OnKeyUp.
            ignoreHotkeyRelease = true;
            activateOnKeydown = true;
            StopRecordInput();
        }else if (recordKeyboard)
        {
            if(appActivated)
            {
                // Recorded keys are swallowed while the application is in front, except Alt keys,
                // which always pass through.
                if(!JoystickBinding.IsAlt((VirtualKeyShort)e.Key))
                {
                    handled = true;
                }
            }
            Bind_Keyboard(e, true);
        }
    }

    /// <summary>
    /// When idle, releasing Alt+R starts a recording, either with the app in front or with
    /// recordOverride on. The CapsLockRecord* settings choose which input kinds are captured.
    /// During recording, releases are recorded under the same swallowing rule as presses.
    /// </summary>
    void OnKeyUp(object sender, HookEventArgs e, ref bool handled)
    {
        bool appActivated = ApplicationIsActivated();
        if (recordState != RecordingState.Input)
        {
            if (KeyboardFilter(e) && (appActivated || recordOverride))
            {
                if (ignoreHotkeyRelease)
                {
                    ignoreHotkeyRelease = false;
                    return;
                }
                hotkeyStarted = true;
                StartRecordInput(CapsLockRecordMouse, CapsLockRecordKeyboard, CapsLockRecordMouseMove);
                // Alt is still held when R is released, so the recording opens with that Alt press
                // at interval 0. TryCancelAlt removes it later if nothing used it as a modifier.
                keyboardHistory.Add(Keyboard.Input(altState, true), 0);
            }
        }else if (recordKeyboard)
        {
            if(appActivated)
            {
                if(!JoystickBinding.IsAlt((VirtualKeyShort)e.Key))
                {
                    handled = true;
                }
            }

            Bind_Keyboard(e, false);
        }
    }

    /// <summary>
    /// Each event's interval is the time since the previous recorded event of any kind. For
    /// example, a press at tick 1000 followed by its release at 1080 stores 80 with the release.
    /// The scan code is looked up for every key, but arrow keys are recorded by virtual key and
    /// return early.
    /// </summary>
    void Bind_Keyboard(HookEventArgs e, bool down)
    {
        int tick = Environment.TickCount;
        int interval = tick - this.lastKeyboardTick;
        this.lastKeyboardTick = tick;

        VirtualKeyShort virtualKey = (VirtualKeyShort)e.Key;
        var scanCode = Keyboard.vk_to_scan[virtualKey];

        if (JoystickBinding.IsArrowKey(virtualKey))
        {
            keyboardHistory.Add(Keyboard.Input(virtualKey, down), interval);
            return;
        }
        var input = Keyboard.Input(scanCode, down);

        // Numpad digits and Pause keep their scan-code input but also carry the virtual key, so
        // they are not stored by scan code alone.
        if (virtualKey >= VirtualKeyShort.NUMPAD0 && virtualKey <= VirtualKeyShort.NUMPAD9 || VirtualKeyShort.PAUSE == virtualKey)
        {
            input.U.ki.wVk = virtualKey;
        }

        keyboardHistory.Add(input, interval);
    }

    /// <summary>
    /// Only mouseKey and down reach the recorded click. The interval uses the shared
    /// lastKeyboardTick, so mixed key and mouse events keep their relative timing.
    /// </summary>
    void Bind_MouseButton(int typeMask, int mouseKey, int mouseData, int flags, bool down)
    {
        int tick = Environment.TickCount;
        int interval = tick - this.lastKeyboardTick;
        this.lastKeyboardTick = tick;

        keyboardHistory.Add(Keyboard.MouseClick(mouseKey, down), interval);
    }

    void OnMouseDown(object sender, int Button, int mouseData, int direction)
    {
        if(recordState == RecordingState.Input && recordMouse)
            Bind_MouseButton(0, Button, mouseData, direction, true);
    }

    void OnMouseUp(object sender, int Button, int mouseData, int direction)
    {
        if (recordState == RecordingState.Input && recordMouse)
            Bind_MouseButton(0, Button, mouseData, direction, false);
    }

    /// <summary>
    /// Records only the wheel delta. It is timed on the same shared clock as keys and clicks.
    /// </summary>
    void OnMouseWheel(object sender, int delta, int mouseData, int direction)
    {
        if (recordState == RecordingState.Input && recordMouse)
        {
            int tick = Environment.TickCount;
            int interval = tick - this.lastKeyboardTick;
            this.lastKeyboardTick = tick;

            keyboardHistory.Add(Keyboard.MouseScroll(delta), interval);
        }
    }

    /// <summary>
    /// With mouseRecordDelay at 8, moves at ticks 100, 104 and 109 record the first and the third
    /// (109 − 100 = 9), and the 104 move is lost. Accepted moves also advance lastKeyboardTick.
    /// </summary>
    void OnMouseMove(object sender, int dx, int dy)
    {
        if (recordState == RecordingState.Input && recordMouseMove)
        {
            int tick = Environment.TickCount;

            if (tick - this.lastMouseTick >= mouseRecordDelay)
            {
                this.lastMouseTick = tick;

                int interval = tick - this.lastKeyboardTick;
                this.lastKeyboardTick = tick;

                keyboardHistory.Add(Keyboard.MouseMove(dx, dy), interval);
            }
        }
    }

    /// <summary>
    /// Profiles are saved on closing, and closing waits for the write to finish.
    /// </summary>
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        // The HTTP client and the controller objects are released before the profiles are written.
        http.Dispose();
        if (joystick != null)
        {
            joystick.Dispose();
        }

        if (directInput != null)
        {
            directInput.Dispose();
        }

        // Wait blocks the closing handler until the write task ends. Errors are swallowed inside
        // that task, so Wait itself does not throw for a failed write.
        SaveProfiles().Wait();
    }

    /// <summary>
    /// The default name takes a letter from the profile count, where 65 is 'A'. With three
    /// profiles, the new one gets 'D'.
    /// </summary>
    void AddProfile(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        Profiles.Add(new Profile(GetProfileSessionId()) { Name = string.Format(StringTable.GetString3(), (char)(Profiles.Count + 65)), Bindings = new ObservableCollection<JoystickBinding>() });
    }

    /// <summary>
    /// Opens the inline name box prefilled and selected. Enter or loss of focus commits the name
    /// through UpdateProfileName.
    /// </summary>
    void RenameProfile(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (SelectedProfile != null)
        {
            editingProfile = SelectedProfile;
            profileNameBox.Visibility = Visibility.Visible;
            profileNameBox.Text = editingProfile.Name;
            profileNameBox.SelectAll();
            profileNameBox.Focus();
        }
    }

    void OnProfileNameKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            e.Handled = true;
            UpdateProfileName();
        }
    }

    void OnProfileNameLostFocus(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        UpdateProfileName();
    }

    /// <summary>
    /// An empty name falls back to a fixed string. Enter can be followed by a loss of focus, so
    /// this may run twice; the second run writes the same name again.
    /// </summary>
    void UpdateProfileName()
    {
        string name = profileNameBox.Text;
        if (string.IsNullOrEmpty(name))
            name = StringTable.GetString4();
        profileNameBox.Visibility = Visibility.Collapsed;
        editingProfile.Name = name;
    }


    /// <summary>
    /// The profile is removed only after the user confirms. Both selections are cleared so nothing
    /// keeps pointing at the removed profile.
    /// </summary>
    void DeleteProfile(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (SelectedProfile != null)
        {
            if (MessageBox.Show(StringTable.GetString5() + SelectedProfile.Name + StringTable.GetString6(), StringTable.GetString7(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Profiles.Remove(SelectedProfile);
                SelectedProfile = null;
                SelectedBinding = null;
            }
        }
    }


    void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        e.Handled = true;
    }

    /// <summary>
    /// True only when the foreground window belongs to this process. It is false when there is no
    /// foreground window at all.
    /// </summary>
    public static bool ApplicationIsActivated()
    {
        IntPtr foregroundWindow = GetForegroundWindow();
        if (foregroundWindow == IntPtr.Zero) return false;
        int localId = Process.GetCurrentProcess().Id;
        GetWindowThreadProcessId(foregroundWindow, out var foregroundProcessId);
        return foregroundProcessId == localId;
    }

    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

    /// <summary>
    /// A missing file leaves the default profiles. The file is read on the thread pool, parsed on
    /// the calling thread, and the collection is assigned through Dispatch. Any failure is ignored
    /// and keeps the defaults. Afterwards the first profile marked IsDefault is selected, or none
    /// when no profile is marked.
    /// </summary>
    private async Task LoadProfiles()
    {
        string filePath = appPath + StringTable.GetString286();
        if (!File.Exists(filePath))
        {
            return;
        }
        try
        {
            byte[] bytes = await Task.Run(() => File.ReadAllBytes(filePath));
            ProfilesOut profilesData = ProfilesOut.FromBinary(bytes);
            Dispatch(() =>
            {
                return Profiles = profilesData.ToProfiles();
            });
            SelectedProfile = Profiles.FirstOrDefault(h => h.IsDefault);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Serialization happens on the calling thread, so Profiles is never read from a worker thread.
    /// Only the file write runs on the thread pool. When the application directory is missing,
    /// nothing is written and a completed task is returned.
    /// </summary>
    private Task SaveProfiles()
    {
        if (!Directory.Exists(appPath))
        {
            return Task.CompletedTask;
        }

        ProfilesOut profilesData = null;
        try
        {
            profilesData = ProfilesOut.FromProfiles(Profiles);
        }
        catch (Exception)
        {
        }

        return Task.Run(() =>
        {
            try
            {
                string filePath = appPath + StringTable.GetString286();
                File.WriteAllBytes(filePath, profilesData.ToBinary());
            }catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Created once, on the first CreateJoystick call, and reused for every later device search.
    /// </summary>
    private DirectInput directInput;
    /// <summary>
    /// Null whenever no controller is open. PollJoystick sets it back to null after a failed
    /// acquire, which starts a new search.
    /// </summary>
    private Joystick joystick;
    public static string appPath;

    /// <summary>
    /// Acquire runs on the thread pool while this method checks every 5 ms until the call completes
    /// or timeout milliseconds pass. The result is true only if Acquire finished without a fault.
    /// After a timeout, the Acquire call is left running.
    /// </summary>
    private async Task<bool> TryAcquireJoystick(Joystick joystick, int timeout)
    {
        if (joystick == null || joystick.IsDisposed)
        {
            return false;
        }

        int tick = Environment.TickCount;
        Task acquire;
        try
        {
            acquire = Task.Run(() =>
            {
                joystick.Acquire();
            });
            while (!acquire.IsCompleted && Environment.TickCount - tick < timeout)
            {
                await Task.Delay(5);
            }
        }
        catch
        {
            return false;
        }
        return acquire.IsCompleted && !acquire.IsFaulted && !acquire.IsCanceled;
    }

    /// <summary>
    /// Runs on the UI thread through PollLoop. While a device is open the search timer is reset, so
    /// that after a loss the next search runs at once.
    /// </summary>
    private async Task PollJoystick()
    {
        // With a device open, the search timer is pulled one interval into the past. Without a
        // device, a search runs only once initDirectInputInterval has passed since the last one.
        if (this.joystick != null)
        {
            this.initDirectInputLastInterval = Environment.TickCount - initDirectInputInterval;
            if (this.joystick.IsDisposed == false)
            {
                // Captured once, before acquiring, so every update in this batch reaches its
                // bindings with the same timestamp.
                long timestamp = DateTime.Now.Ticks;
                if (await TryAcquireJoystick(this.joystick, 1000))
                {
                    // The await lets other UI work run in the meantime, so the device may already
                    // be disposed or gone when control comes back.
                    if(this.joystick == null || this.joystick.IsDisposed)
                    {
                        return;
                    }
                    this.joystick.Poll();
                    var joystickDatas = this.joystick.GetBufferedData();
                    // Without a selected profile, the buffer is still read, which empties it, but
                    // the updates are discarded.
                    if (SelectedProfile == null)
                    {
                        return;
                    }
                    foreach (var state in joystickDatas)
                    {
                        // Only the first update in a batch completes a joystick capture. Once the
                        // state is reset, the remaining updates in the same batch go to the
                        // bindings as usual.
                        if (recordState == RecordingState.Joystick)
                        {
                            this.joystickBuffer = state;
                            recordState = RecordingState.None;
                        }
                        else
                        {
                            this.InvokeBindings(state, timestamp);
                        }
                    }
                } else
                {
                    // A failed or timed-out acquire drops the device. Because of the timer reset
                    // above, the next poll searches again at once.
                    this.joystick.Dispose();
                    this.joystick = null;
                }
            }
        }else if (Environment.TickCount - this.initDirectInputLastInterval >= MainWindow.initDirectInputInterval)
        {
            // Recording the search time first keeps the next search at least
            // initDirectInputInterval away, even if this one finds nothing.
            this.initDirectInputLastInterval = Environment.TickCount;
            this.CreateJoystick();
        }
    }

    /// <summary>
    /// Returns true at once when a device is already open. Each enumeration loop overwrites id, so
    /// the last attached gamepad is chosen, or the last attached joystick if there is no gamepad.
    /// </summary>
    private bool CreateJoystick()
    {
        if(joystick != null)
        {
            return true;
        }
        if (this.directInput == null)
        {
            this.directInput = new DirectInput();
        }

        //search first element
        Guid id = Guid.Empty;

        //prefer gamepad
        foreach (var instance in this.directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly))
        {
            id = instance.InstanceGuid;
        }
        if (id == Guid.Empty)
        {
            // if not, choose normal joystick
            foreach (var instance in this.directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AttachedOnly))
            {
                id = instance.InstanceGuid;
            }
        }
        if (id == Guid.Empty)
        {
            return false;
        }

        // Instantiate the joystick
        this.joystick = new Joystick(this.directInput, id);
        if (this.joystick == null)
        {
            return false;
        }
        // The device keeps up to 128 buffered updates between polls. DeadZone 2800 uses
        // DirectInput's 0–10000 scale, so it is 28% of the axis range.
        this.joystick.Properties.BufferSize = 128;
        this.joystick.Properties.DeadZone = 2800;

        // An acquire failure returns false but keeps the device. PollJoystick will retry the
        // acquire through TryAcquireJoystick.
        try
        {
            this.joystick.Acquire();
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Runs forever on the thread pool. Dispatcher.Invoke only starts PollJoystick on the UI thread
    /// and hands back its task, whose awaits continue on the UI thread. If no Application exists
    /// yet, pollTask stays null and the next pass tries again.
    /// </summary>
    private void PollLoop()
    {
        while (true)
        {
            if (pollTask == null || pollTask.IsCompleted)
            {
                pollTask = Application.Current?.Dispatcher?.Invoke(() =>
                {
                    return this.PollJoystick();
                });
            }
            Thread.Sleep(16);
        }
    }

    /// <summary>
    /// Every binding in the selected profile whose offset equals the update's offset gets the
    /// value, so several bindings on one control all fire.
    /// </summary>
    private void InvokeBindings(JoystickUpdate state, long timestamp)
    {
        if (SelectedProfile == null)
        {
            return;
        }
        foreach (var binding in SelectedProfile.Bindings)
        {
            if (binding.offset == state.Offset)
            {
                binding.Invoke(state.Value, timestamp);
            }
        }
    }

    /// <summary>
    /// Removes the selected binding from the selected profile. The selection is then cleared.
    /// </summary>
    void OnDeleteBindingClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (SelectedProfile != null)
        {
            if (SelectedBinding != null)
            {
                SelectedProfile.Bindings.Remove(SelectedBinding);
                SelectedBinding = null;
            }
        }
    }

    /// <summary>
    /// Each new binding gets a fresh session id and belongs to the profile that was selected when
    /// it was added.
    /// </summary>
    void AddBinding(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (SelectedProfile != null)
        {
            var binding = new JoystickBinding(GetBindingSessionId(), SelectedProfile);
            SelectedProfile.Bindings.Add(binding);
        }
    }

    /// <summary>
    /// A second click during a capture cancels it. Otherwise the click switches to joystick capture
    /// for the binding in the button's Tag, then polls every 20 ms until PollJoystick captures an
    /// update or the capture is cancelled. The binding is written only if it was not cancelled and
    /// the same profile is still selected.
    /// </summary>
    async void OnBindButtonClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (recordState == RecordingState.Joystick)
        {
            recordState = RecordingState.None;
            this.RecordState = recordState;
            recordStart = true;
            return;
        }

        if (recordState != RecordingState.None || SelectedProfile == null)
        {
            return;
        }

        this.RecordState = RecordingState.Joystick;
        recordState = RecordingState.Joystick;
        recordStart = false;
        if (!(sender is Button button))
        {
            return;
        }

        RecordProfile = SelectedProfile;
        RecordBinding = SelectedBinding = (JoystickBinding)button.Tag;

        while (recordState == RecordingState.Joystick)
        {
            await Task.Delay(20);
        }
        this.RecordState = recordState;

        if(SelectedProfile == RecordProfile && recordStart == false)
        {
            // joystickBuffer holds the update that ended the wait loop above.
            SetBinding(RecordProfile.Bindings, RecordBinding, joystickBuffer.Offset, joystickBuffer.Value);
        }
    }

    /// <summary>
    /// One button handles three cases. It stops input recording, with activateOnKeydown cleared so
    /// TryCancelAlt skips the trailing-Alt cleanup. Or it stops the toggle recorder. Or, when idle,
    /// it starts a keyboard-only recording for the binding in the sender's Tag.
    /// </summary>
    void OnRecordInputButtonClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (recordState == RecordingState.Input)
        {
            activateOnKeydown = false;
            StopRecordInput();
            return;
        }

        if (ToggleRecorder.Instance.IsRecording)
        {
            StopRecordMouseButton();
            return;
        }

        if (SelectedProfile != null && recordState == RecordingState.None)
        {
            SelectedBinding = (sender as FrameworkElement).Tag as JoystickBinding;
            hotkeyStarted = false;
            StartRecordInput(false, true, false);
        }
    }

    /// <summary>
    /// Binds b first, then unbinds every other binding in the group that IsSameBinding matches with
    /// b. A control therefore ends up driving only the newest binding in that group.
    /// </summary>
    public void SetBinding(IEnumerable<JoystickBinding> bindingGroup, JoystickBinding b, JoystickOffset offset, int val)
    {
        b.BindJoystick(offset, val);
        foreach (JoystickBinding item in bindingGroup)
        {
            if (b != item && JoystickBinding.IsSameBinding(b, item))
            {
                item.UnbindJoystick();
            }
        }
    }

    /// <summary>
    /// The UI-facing copy of the recording state. Recording logic checks the recordState field
    /// instead, and the toggle recorder sets only this property.
    /// </summary>
    public RecordingState RecordState
    {
        get => (RecordingState)GetValue(RecordStateProperty);
        set => SetValue(RecordStateProperty, value);
    }

    public Profile RecordProfile
    {
        get => (Profile)GetValue(RecordProfileProperty);
        set => SetValue(RecordProfileProperty, value);
    }

    public JoystickBinding RecordBinding
    {
        get => (JoystickBinding)GetValue(RecordBindingProperty);
        set => SetValue(RecordBindingProperty, value);
    }

    public static readonly DependencyProperty RecordProfileProperty = DependencyProperty.Register(StringTable.GetString65(), typeof(Profile), typeof(MainWindow));
    public static readonly DependencyProperty RecordBindingProperty = DependencyProperty.Register(StringTable.GetString66(), typeof(JoystickBinding), typeof(MainWindow));
    public static readonly DependencyProperty RecordStateProperty = DependencyProperty.Register(StringTable.GetString67(), typeof(RecordingState), typeof(MainWindow));
    /// <summary>
    /// These three defaults, all true, apply only to recordings started by the Alt+R hotkey. The
    /// record button always starts a keyboard-only recording.
    /// </summary>
    public static readonly DependencyProperty CapsLockRecordMouseProperty = DependencyProperty.Register(StringTable.GetString68(), typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
    public static readonly DependencyProperty CapsLockRecordMouseMoveProperty = DependencyProperty.Register(StringTable.GetString69(), typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
    public static readonly DependencyProperty CapsLockRecordKeyboardProperty = DependencyProperty.Register(StringTable.GetString70(), typeof(bool), typeof(MainWindow), new PropertyMetadata(true)); 

    public bool CapsLockRecordMouse
    {
        get => (bool)GetValue(CapsLockRecordMouseProperty);
        set => SetValue(CapsLockRecordMouseProperty, value);
    }

    public bool CapsLockRecordMouseMove
    {
        get => (bool)GetValue(CapsLockRecordMouseMoveProperty);
        set => SetValue(CapsLockRecordMouseMoveProperty, value);
    }

    public bool CapsLockRecordKeyboard
    {
        get => (bool)GetValue(CapsLockRecordKeyboardProperty);
        set => SetValue(CapsLockRecordKeyboardProperty, value);
    }

    public enum RecordingState
    {
        None = 0,
        Joystick = 1,
        Voice = 2,
        Input = 3,
    }

    /// <summary>
    /// Starts nothing unless the state is idle and both a profile and a binding are selected. On
    /// success the target is fixed in RecordProfile and RecordBinding, and the history starts
    /// empty.
    /// </summary>
    void StartRecordInput(bool mouse, bool key, bool mouseMove)
    {
        if (recordState == RecordingState.None)
        {
            if (SelectedProfile != null)
            {
                if (SelectedBinding != null)
                {
                    RecordProfile = SelectedProfile;
                    RecordBinding = SelectedBinding;
                    recordState = RecordingState.Input;
                    RecordState = RecordingState.Input;
                    recordMouse = mouse;
                    recordKeyboard = key;
                    recordMouseMove = mouseMove;
                    keyboardHistory = new InputSequence(new List<KeyTime>());
                }
            }
        }
    }

    /// <summary>
    /// The capture flags are cleared first so hook events arriving during the cleanup are not
    /// recorded. The history is written only when the selected profile is still the one recording
    /// began in. It is passed as the second sequence, with an empty first one.
    /// </summary>
    void StopRecordInput()
    {
        if (recordState == RecordingState.Input)
        {
            recordState = RecordingState.None;
            RecordState = RecordingState.None;
            recordMouse = false;
            recordKeyboard = false;
            recordMouseMove = false;
            if (SelectedProfile == RecordProfile)
            {
                TryCancelAlt();
                RecordBinding.BindInput(new InputSequence(new List<KeyTime>()), keyboardHistory, null);
                RecordBinding = null;
            }
        }
    }

    /// <summary>
    /// Uses the ToggleRecorder singleton instead of the recordState field. Only the RecordState
    /// property changes, so the key and mouse hook handlers record nothing during this mode.
    /// </summary>
    void RecordMouseButton()
    {
        if (!ToggleRecorder.Instance.IsRecording)
        {
            if (SelectedProfile != null)
            {
                if (SelectedBinding != null)
                {
                    ToggleRecorder.Instance.Start();
                    RecordProfile = SelectedProfile;
                    RecordBinding = SelectedBinding;
                    RecordState = RecordingState.Input;
                }
            }
        }
    }

    /// <summary>
    /// Binds the collected toggles under ToggleRecorder.Title, but only if the selected profile is
    /// still the recording one.
    /// </summary>
    void StopRecordMouseButton()
    {
        if (ToggleRecorder.Instance.IsRecording)
        {
            RecordState = RecordingState.None;
            ToggleRecorder.Instance.Stop();
            if (SelectedProfile == RecordProfile)
            {
                RecordBinding.BindInput(ToggleRecorder.Instance.Toggles.ToArray(), ToggleRecorder.Title);
                RecordBinding = null;
            }
        }
    }

    void OnRecordMouseMenuItemClick(object sender, RoutedEventArgs e)
    {
        MenuItem item = (MenuItem)sender;
        // A Tag, when present, wins over the Header as the title. Either value must be a string,
        // or the cast throws.
        ToggleRecorder.Title = item.Tag != null ? (string)item.Tag : (string)item.Header;
        RecordMouseButton();
    }

    void RecordSwitchProfile(object sender, RoutedEventArgs e)
    {
        // The menu item's DataContext is the target profile. The binding gets an empty input
        // sequence plus a command that switches to that profile by Guid id, with no recording
        // step.
        Profile profile = (Profile)((MenuItem)sender).DataContext;
        if (SelectedBinding != null)
        {
            SelectedBinding.BindInput(new[]
            {
                new ToggleNode(InputSequence.Empty, new AdditionalCommands(new AdditionalCommand(profile.id, AdditionalCommand.SwitchProfile)))
            }, StringTable.GetString54() + profile.Name);
        }
    }

    void OpenAdvancedConfig(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (SelectedProfile != null && SelectedBinding != null)
        {
            // Opens modally, so it blocks until the dialog closes.
            new AdvancedConfigWindow().ShowDialog(this, SelectedBinding);
        }
    }

    /// <summary>
    /// Climbs the Parent chain to the owning ContextMenu, whose PlacementTarget carries the binding
    /// in its Tag. The preset comes from the clicked item's Tag, set by Init_keyboardMenu. Items
    /// whose Tag holds no BindingOut change nothing.
    /// </summary>
    void OnPresetMenuItemClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        var item = (sender as MenuItem)?.Parent;
        ContextMenu menu = null;
        while (item is FrameworkElement element)
        {
            if(element is ContextMenu)
            {
                menu = element as ContextMenu;
                break;
            }
            item = element.Parent;
        }
        var binding = (menu?.PlacementTarget as FrameworkElement)?.Tag as JoystickBinding;

        var preset = (sender as MenuItem)?.Tag as BindingOut;
        if (preset != null && binding != null)
        {
            binding.BindInput(preset.toggleSequences, preset.bindingText);
            binding.isPreset = true;
        }
    }

    void CloseContextMenu(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        // Closes the menu only when the sender sits directly inside a ContextMenu.
        var menu = (sender as FrameworkElement)?.Parent as ContextMenu;
        if (menu != null)
        {
            menu.IsOpen = false;
        }
    }

    /// <summary>
    /// Builds a preset with an empty first sequence and a second sequence of press then release,
    /// with delay on each step. This overload sends by scan code.
    /// </summary>
    BindingOut KeyPressPreset(ScanCodeShort input, int delay, string name = null) 
        => new BindingOut(new InputSequence(new List<KeyTime>()),
          new InputSequence(new List<KeyTime>
          {
              new KeyTime(Keyboard.Input(input, true), delay),
              new KeyTime(Keyboard.Input(input, false), delay)
          }), name, true);

    /// <summary>
    /// Same shape as the overload above, but the key is sent by virtual key.
    /// </summary>
    BindingOut KeyPressPreset(VirtualKeyShort input, int delay, string name = null)
        => new BindingOut(new InputSequence(new List<KeyTime>()),
          new InputSequence(new List<KeyTime>
          {
              new KeyTime(Keyboard.Input(input, true), delay),
              new KeyTime(Keyboard.Input(input, false), delay)
          }), name, true);

    void Init_keyboardMenu()
    {
        var keyboardMenu = GetResource<ContextMenu>(StringTable.GetString8());
        // The table is indexed by menu group, then submenu, then item, and must follow the item
        // order of the context-menu resource. Null entries leave that item's Tag null, which
        // OnPresetMenuItemClick ignores.
        var presets = new BindingOut[][][]
        {
            new BindingOut[][]
            {
                new BindingOut[]
                {
                    KeyPressPreset(ScanCodeShort.KEY_F, 10, StringTable.GetString9()),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString10(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString11(), true),
                    KeyPressPreset(VirtualKeyShort.UP, 10, StringTable.GetString12()),
                    KeyPressPreset(VirtualKeyShort.DOWN, 10, StringTable.GetString13()),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, true), 10),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.UP, true), 10),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.UP, false), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, false), 10),
                    }), StringTable.GetString14(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, true), 10),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, true), 10),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, false), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, false), 10),
                    }), StringTable.GetString15(), true),
                    KeyPressPreset(ScanCodeShort.KEY_E, 10, StringTable.GetString16()),
                    KeyPressPreset(ScanCodeShort.KEY_H, 10, StringTable.GetString17()),
                    KeyPressPreset(ScanCodeShort.F9, 10, StringTable.GetString18()),
                    KeyPressPreset(ScanCodeShort.KEY_M, 10, StringTable.GetString19()),
                    KeyPressPreset(ScanCodeShort.KEY_R, 10, StringTable.GetString20()),
                    KeyPressPreset(ScanCodeShort.KEY_P, 10, StringTable.GetString21()),
                    KeyPressPreset(ScanCodeShort.KEY_C, 10, StringTable.GetString22()),
                    KeyPressPreset(ScanCodeShort.KEY_T, 10, StringTable.GetString23()),
                    KeyPressPreset(ScanCodeShort.KEY_D, 10, StringTable.GetString24()),
                    KeyPressPreset(ScanCodeShort.KEY_L, 10, StringTable.GetString25()),
                    KeyPressPreset(ScanCodeShort.KEY_O, 10, StringTable.GetString26()),
                    KeyPressPreset(ScanCodeShort.KEY_G, 10, StringTable.GetString27()),
                    KeyPressPreset(ScanCodeShort.KEY_X, 10, StringTable.GetString28()),
                    KeyPressPreset(ScanCodeShort.KEY_A, 10, StringTable.GetString29()),
                    KeyPressPreset(ScanCodeShort.KEY_S, 10, StringTable.GetString30()),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, true), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.KEY_S, true), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.KEY_S, false), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, false), 10),
                    }), StringTable.GetString31(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, true), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.KEY_Z, true), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.KEY_Z, false), 10),
                        new KeyTime(Keyboard.Input(ScanCodeShort.VK_CONTROL, false), 10),
                    }), StringTable.GetString32(), true),
                    KeyPressPreset(ScanCodeShort.ESC, 10, StringTable.GetString33()),
                    KeyPressPreset(ScanCodeShort.F5, 10, StringTable.GetString34()),
                    KeyPressPreset(ScanCodeShort.KEY_Q, 10, StringTable.GetString35()),
                }},
            new BindingOut[][]
            {
                new BindingOut[]
                {
                    KeyPressPreset(ScanCodeShort.KEY_Q, 10, StringTable.GetString36()),
                    KeyPressPreset(ScanCodeShort.KEY_E, 10, StringTable.GetString37()),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString10(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString11(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.ESC, true), 150),
                        new KeyTime(Keyboard.Input(ScanCodeShort.ESC, false), 2500),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, true), 150),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, false), 700),
                        new KeyTime(Keyboard.Input(ScanCodeShort.Enter, true), 150),
                        new KeyTime(Keyboard.Input(ScanCodeShort.Enter, false), 0)
                    }), StringTable.GetString19(), true),
                    KeyPressPreset(ScanCodeShort.KEY_X, 10, StringTable.GetString38()),
                    KeyPressPreset(ScanCodeShort.KEY_Z, 10, StringTable.GetString39()),
                    KeyPressPreset(ScanCodeShort.KEY_J, 10, StringTable.GetString40()),
                    KeyPressPreset(ScanCodeShort.KEY_G, 10, StringTable.GetString41()),
                    KeyPressPreset(ScanCodeShort.KEY_F, 10, StringTable.GetString42()),
                    KeyPressPreset(ScanCodeShort.KEY_I, 10, StringTable.GetString43()),
                    KeyPressPreset(ScanCodeShort.KEY_R, 10, StringTable.GetString44()),
                    KeyPressPreset(ScanCodeShort.OEM_3, 10, StringTable.GetString45()),
                    KeyPressPreset(ScanCodeShort.KEY_P, 10, StringTable.GetString46()),
                    KeyPressPreset(ScanCodeShort.OEM_MINUS, 10, StringTable.GetString47()),
                    KeyPressPreset(ScanCodeShort.KEY_V, 10, StringTable.GetString48()),
                    KeyPressPreset(ScanCodeShort.ESC, 10, StringTable.GetString49()),
                    KeyPressPreset(ScanCodeShort.Enter, 10, StringTable.GetString50()),
                }},
            new BindingOut[][]
            {
                new BindingOut[]
                {
                    KeyPressPreset(ScanCodeShort.KEY_Q, 10, StringTable.GetString36()),
                    KeyPressPreset(ScanCodeShort.KEY_E, 10, StringTable.GetString37()),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString10(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString11(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.UP, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.UP, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString51(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, true), 50),
                    }), new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, false), 0)
                    }), Int32.MaxValue, 1, StringTable.GetString52(), true),
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.Input(ScanCodeShort.ESC, true), 150),
                        new KeyTime(Keyboard.Input(ScanCodeShort.ESC, false), 1700),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, true), 150),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, false), 700),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, true), 150),
                        new KeyTime(Keyboard.Input(VirtualKeyShort.DOWN, false), 700),
                        new KeyTime(Keyboard.Input(ScanCodeShort.Enter, true), 150),
                        new KeyTime(Keyboard.Input(ScanCodeShort.Enter, false), 0)
                    }), StringTable.GetString19(), true),
                    KeyPressPreset(ScanCodeShort.KEY_X, 10, StringTable.GetString38()),
                    KeyPressPreset(ScanCodeShort.KEY_Z, 10, StringTable.GetString39()),
                    KeyPressPreset(ScanCodeShort.KEY_H, 10, StringTable.GetString40()),
                    KeyPressPreset(ScanCodeShort.KEY_G, 10, StringTable.GetString41()),
                    KeyPressPreset(ScanCodeShort.KEY_F, 10, StringTable.GetString42()),
                    KeyPressPreset(ScanCodeShort.KEY_I, 10, StringTable.GetString43()),
                    KeyPressPreset(ScanCodeShort.KEY_R, 10, StringTable.GetString44()),
                    KeyPressPreset(ScanCodeShort.OEM_3, 10, StringTable.GetString45()),
                    KeyPressPreset(ScanCodeShort.KEY_P, 10, StringTable.GetString46()),
                    KeyPressPreset(ScanCodeShort.OEM_MINUS, 10, StringTable.GetString47()),
                    KeyPressPreset(ScanCodeShort.KEY_V, 10, StringTable.GetString48()),
                    KeyPressPreset(ScanCodeShort.ESC, 10, StringTable.GetString49()),
                    KeyPressPreset(ScanCodeShort.Enter, 10, StringTable.GetString50()),
                }},
            new BindingOut[][]
            {
                new BindingOut[]
                {
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.MouseClick(0, true), 50),
                        new KeyTime(Keyboard.MouseClick(0, false), 50),
                    }), StringTable.GetString53(), true),
                    new BindingOut(new ToggleNode[]
                    {
                        new ToggleNode(new InputBinding(
                            new InputSequence(new List<KeyTime>() {
                                new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, true), 25),
                                new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, false), 25)
                            }),
                            Int32.MaxValue ), 1000, new List<Tuple<int, InputBinding>>()
                        {
                            new Tuple<int, InputBinding>(1000, new InputBinding(new InputSequence(new List<KeyTime>()
                            {
                                new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, true), 50),
                                new KeyTime(Keyboard.Input(VirtualKeyShort.LEFT, false), 50)
                            }))),
                            new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(new InputSequence(new List<KeyTime>()))),
                        })
                    }, StringTable.GetString10(), true),
                    new BindingOut(new ToggleNode[]
                    {
                        new ToggleNode(new InputBinding(
                            new InputSequence(new List<KeyTime>() {
                                new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, true), 25),
                                new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, false), 25)
                            }),
                            Int32.MaxValue ), 1000, new List<Tuple<int, InputBinding>>()
                        {
                            new Tuple<int, InputBinding>(1000, new InputBinding(new InputSequence(new List<KeyTime>()
                            {
                                new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, true), 50),
                                new KeyTime(Keyboard.Input(VirtualKeyShort.RIGHT, false), 50)
                            }))),
                            new Tuple<int, InputBinding>(Int32.MaxValue, new InputBinding(new InputSequence(new List<KeyTime>()))),
                        })
                    }, StringTable.GetString11(), true),
                    null,
                    null,
                    null,
                }},
            new BindingOut[][]
            {
                new BindingOut[]
                {
                    new BindingOut(new InputSequence(new List<KeyTime>()),
                    new InputSequence(new List<KeyTime>
                    {
                        new KeyTime(Keyboard.MouseClick(0, true), 50),
                        new KeyTime(Keyboard.MouseClick(0, false), 50),
                    }), StringTable.GetString53(), true),
                    null,
                }},
        };

        for (int i = 0; i < presets.Length; i++)
        {
            var groupItem = keyboardMenu.Items[i] as MenuItem;
            // Each group in this table has exactly one inner array, so only this branch runs: its
            // presets go directly onto the group's own items.
            if (presets[i].Length == 1)
            {
                for (int i1 = 0; i1 < presets[i][0].Length; i1++)
                {
                    (groupItem.Items[i1] as FrameworkElement).Tag = presets[i][0][i1];
                }
            }
            else
            {
                for (int i1 = 0; i1 < presets[i].Length; i1++)
                {
                    for (int i2 = 0; i2 < presets[i][i1].Length; i2++)
                    {
                        // Groups with several inner arrays map each inner array to one submenu of
                        // the group. A menu with fewer items than the table throws here.
                        var subMenuItem = groupItem.Items[i1] as MenuItem;
                        (subMenuItem.Items[i2] as FrameworkElement).Tag = presets[i][i1][i2];
                    }
                }
            }
        }
    }

    void OnRecordOverrideChecked(object sender, RoutedEventArgs e)
    {
        // Lets the Alt+R release start recording while another application has focus.
        recordOverride = true;
    }

    void OnRecordOverrideUnchecked(object sender, RoutedEventArgs e)
    {
        recordOverride = false;
    }
}
}
