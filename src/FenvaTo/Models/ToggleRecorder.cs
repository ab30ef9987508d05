/*
 * Records toggle nodes from keyboard hook events while recording is on. Start clears earlier
 * results and subscribes to key-up and mouse-move events, and Stop unsubscribes. Each Caps Lock
 * release adds a node that moves the mouse to the last position seen.
 */
using System.Collections.Generic;

namespace FenvaTo.Models {
  public class ToggleRecorder {
    /// <summary>
    /// Created lazily on first access.
    /// </summary>
    public static ToggleRecorder Instance {
      get {
        if (_Instance == null) _Instance = new ToggleRecorder();
        return _Instance;
      }
    }
    private static ToggleRecorder _Instance;
    public bool IsRecording = false;
    KeyboardHook hook = new KeyboardHook();
    public List<ToggleNode> Toggles = new List<ToggleNode>();
    private int mouseX;
    private int mouseY;

    /// <summary>
    /// The IsRecording guard keeps a second Start from subscribing the handlers twice.
    /// </summary>
    public void Start() {
      if (IsRecording) return;
      Toggles.Clear();
      IsRecording = true;
      hook.KeyUp += Hook_KeyUp;
      hook.MouseMove += Hook_MouseMove;
    }
    public void Stop() {
      if (!IsRecording) return;
      IsRecording = false;
      hook.KeyUp -= Hook_KeyUp;
      hook.MouseMove -= Hook_MouseMove;
    }
    private void Hook_MouseMove(object sender, int x, int y) {
      mouseX = x;
      mouseY = y;
    }
    private void Hook_KeyUp(object sender, HookEventArgs e, ref bool handled) {
      // mouseX and mouseY stay 0 until the first mouse-move event arrives.
      if (e.Key == System.Windows.Forms.Keys.Capital) {
        this.Toggles.Add(new ToggleNode(new InputSequence(new List<KeyTime>() {
          new KeyTime(Keyboard.MouseMove(mouseX, mouseY), 0 )
        })));
      }
    }

    private static string _Title;
    public static string Title { 
      get { 
        return _Title; 
      }
      set {
        _Title = value;
      }
    }
  }
}
