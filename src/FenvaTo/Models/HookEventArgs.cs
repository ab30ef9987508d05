/*
 * Packages a key code and the Alt, Control and Shift state for keyboard hook events.
 */
using System;
using System.Windows.Forms;
using static FenvaTo.KeyboardHook;

namespace FenvaTo.Models{
  public class HookEventArgs : EventArgs {

    private static readonly uint LLKHF_ALTDOWN = 0x00000020;

    public System.Windows.Forms.Keys Key;
    public bool Alt;
    public bool Control;
    public bool Shift;

    /// <summary>
    /// Reads all three modifiers from the modifier state at the moment of construction, not from
    /// the event itself.
    /// </summary>
    public HookEventArgs(uint keyCode) {
      Key = (System.Windows.Forms.Keys)keyCode;
      Alt = (System.Windows.Forms.Control.ModifierKeys & Keys.Alt) != 0;
      Control = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) != 0;
      Shift = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0;
    }

    public HookEventArgs(KBDLLHOOKSTRUCT hookData) {
      Key = (System.Windows.Forms.Keys)hookData.vkCode;
      // Alt comes from the hook's own LLKHF_ALTDOWN flag bit, while Control and Shift come from
      // the current modifier state.
      Alt = (hookData.flags & LLKHF_ALTDOWN) != 0;
      Control = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) != 0;
      Shift = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0;
    }
  }
}
