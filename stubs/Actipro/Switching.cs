// Stand-in for the window switcher: while its key gestures are held it steps through the dock site's open windows, and Close activates the one selected last.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking.Switching
{
  public class Switcher : Control
  {
    private DockingWindow mySelected;

    public bool IsOpen { get; private set; }
    public KeyGesture SelectNextDocumentKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control);
    public KeyGesture SelectPreviousDocumentKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift);
    public KeyGesture SelectNextToolWindowKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Alt);
    public KeyGesture SelectPreviousToolWindowKeyGesture { get; set; } = new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift);

    public void Close()
    {
      var selected = mySelected;
      IsOpen = false;
      mySelected = null;
      selected?.Activate();
    }

    private KeyGesture Gesture(KeyEventArgs e) =>
      new[] {SelectNextDocumentKeyGesture, SelectPreviousDocumentKeyGesture, SelectNextToolWindowKeyGesture, SelectPreviousToolWindowKeyGesture}
        .FirstOrDefault(g => g != null && g.Matches(null, e));

    private bool IsActivationKey(KeyEventArgs e) => Gesture(e) != null;

    // Each gesture selects (and shows the tab of) the next open document or tool window, the "previous" ones backwards, starting
    // from the dock site's active window when the switcher opens and from the one selected last while it is open.
    internal void ProcessKeyDown(DockSite dockSite, KeyEventArgs e)
    {
      var gesture = Gesture(e);
      if (gesture == null) return;
      e.Handled = true;
      var documents = gesture == SelectNextDocumentKeyGesture || gesture == SelectPreviousDocumentKeyGesture;
      var back = gesture == SelectPreviousDocumentKeyGesture || gesture == SelectPreviousToolWindowKeyGesture;
      var windows = (documents ? dockSite.DocumentWindows.Cast<DockingWindow>() : dockSite.ToolWindows).Where(w => w.IsOpen).ToList();
      var i = windows.IndexOf(IsOpen ? mySelected : dockSite.Active);
      IsOpen = true;
      if (windows.Count == 0) return;
      mySelected = windows[back ? (i < 0 ? windows.Count - 1 : (i + windows.Count - 1) % windows.Count) : (i + 1) % windows.Count];
      (mySelected.Parent as DockingWindowContainer)?.Select(mySelected);
    }
  }
}
