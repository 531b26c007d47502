// Stand-in for the window switcher: key gestures that open it, IsOpen and Close.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking.Switching
{
  public class Switcher : Control
  {
    public bool IsOpen { get; private set; }
    public KeyGesture SelectNextDocumentKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control);
    public KeyGesture SelectPreviousDocumentKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift);
    public KeyGesture SelectNextToolWindowKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Alt);
    public KeyGesture SelectPreviousToolWindowKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift);

    public void Close() => IsOpen = false;

    private bool IsActivationKey(KeyEventArgs e) =>
      new[] {SelectNextDocumentKeyGesture, SelectPreviousDocumentKeyGesture, SelectNextToolWindowKeyGesture, SelectPreviousToolWindowKeyGesture}
        .Any(g => g != null && g.Matches(null, e));

    private void ProcessKeyDown(DockSite dockSite, KeyEventArgs e)
    {
      if (IsOpen || !IsActivationKey(e)) return;
      IsOpen = true;
      e.Handled = true;
    }
  }
}
