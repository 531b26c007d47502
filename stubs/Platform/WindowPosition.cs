// Stand-in for the platform's window position settings, window message hooks and on-screen anchoring: WPF windows and hooks on this thread.
using System;
using System.Windows;
using System.Windows.Interop;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.UI.StdApplicationUI.Docking;
using JetBrains.Util.Logging;

namespace JetBrains.Interop.WinApi
{
  public enum WindowsMessages
  {
    WM_MOVE = 0x0003,
    WM_SYSCOLORCHANGE = 0x0015,
    WM_LBUTTONDOWN = 0x0201,
    WM_RBUTTONDOWN = 0x0204,
    WM_MBUTTONDOWN = 0x0207,
    WM_XBUTTONDOWN = 0x020B
  }
}

namespace JetBrains.Application.Interop.NativeHook
{
  public interface IWindowsHookManager
  {
    // hwnd zero: messages to any window of this thread, broadcasts included; handle: the message goes no further.
    void AdviseWindowMessage(Lifetime lifetime, IntPtr hwnd, WindowsMessages message, bool handle, Action<MSG> handler);
  }

  [ShellComponent]
  public class WindowsHookManager : IWindowsHookManager
  {
    public void AdviseWindowMessage(Lifetime lifetime, IntPtr hwnd, WindowsMessages message, bool handle, Action<MSG> handler)
    {
      var source = hwnd == IntPtr.Zero ? new HwndSource(new HwndSourceParameters("WindowsHookManager") {WindowStyle = 0}) : HwndSource.FromHwnd(hwnd);
      if (source != null)
      {
        HwndSourceHook hook = (IntPtr h, int msg, IntPtr w, IntPtr l, ref bool handled) =>
        {
          if (msg != (int) message) return IntPtr.Zero;
          handler(new MSG {hwnd = h, message = msg, wParam = w, lParam = l});
          handled |= handle;
          return IntPtr.Zero;
        };
        source.AddHook(hook);
        lifetime.AddAction(() => { if (hwnd == IntPtr.Zero) source.Dispose(); else source.RemoveHook(hook); });
      }
      // Messages posted to other windows pass the thread's filter only; the sent ones reach the hook above.
      if (hwnd != IntPtr.Zero && source != null) return;
      var own = source == null ? IntPtr.Zero : source.Handle;
      ThreadMessageEventHandler filter = (ref MSG msg, ref bool handled) =>
      {
        if (msg.message != (int) message || msg.hwnd == own || (hwnd != IntPtr.Zero && msg.hwnd != hwnd)) return;
        handler(msg);
        handled |= handle;
      };
      lifetime.AddBracket(() => ComponentDispatcher.ThreadFilterMessage += filter, () => ComponentDispatcher.ThreadFilterMessage -= filter);
    }
  }
}

namespace JetBrains.UI.PopupLayout
{
  // The element's bounds on screen, in device pixels; updated on layout passes and when its window moves.
  public class AvalonAnchoringRect
  {
    public AvalonAnchoringRect(Lifetime lifetime, UIElement element, IWindowsHookManager hookManager)
    {
      Rectangle = new Property<System.Drawing.Rectangle>(lifetime, "AvalonAnchoringRect.Rectangle");
      var windowHooks = new SequentialLifetimes(lifetime);
      var hwnd = IntPtr.Zero;
      EventHandler update = null;
      update = (sender, args) =>
      {
        var source = PresentationSource.FromVisual(element) as HwndSource;
        if (source == null) return;
        if (source.Handle != hwnd)
        {
          hwnd = source.Handle;
          windowHooks.Next(lt => hookManager.AdviseWindowMessage(lt, hwnd, WindowsMessages.WM_MOVE, false, msg => update(null, EventArgs.Empty)));
        }
        var topLeft = element.PointToScreen(new Point(0, 0));
        var bottomRight = element.PointToScreen(new Point(element.RenderSize.Width, element.RenderSize.Height));
        Rectangle.Value = new System.Drawing.Rectangle((int) Math.Round(topLeft.X), (int) Math.Round(topLeft.Y),
          (int) Math.Round(bottomRight.X - topLeft.X), (int) Math.Round(bottomRight.Y - topLeft.Y));
      };
      lifetime.AddBracket(() => element.LayoutUpdated += update, () => element.LayoutUpdated -= update);
      update(null, EventArgs.Empty);
    }

    public IProperty<System.Drawing.Rectangle> Rectangle { get; }
  }
}

namespace JetBrains.UI.StdApplicationUI.Docking
{
  public struct PointRelativeToMainWindow
  {
    public Vector Value { get; set; }
  }
}

namespace JetBrains.UI.Settings
{

  // A window's centre, as an offset from its owner's centre (from the work area's centre for an unowned window), and its size.
  public class OwnedDialogPosition
  {
    public OwnedDialogPosition(PointRelativeToMainWindow centerLocation, Size size)
    {
      CenterLocation = centerLocation;
      Size = size;
    }

    public PointRelativeToMainWindow CenterLocation { get; }
    public Size Size { get; }

    // Places the window as the property says, now and on each change, and stores each move or resize of the window (in its normal state) into the property.
    public static void BindToSettings(Lifetime lifetime, IProperty<OwnedDialogPosition> property, Window window)
    {
      var updating = false;
      Func<Vector> origin = () =>
      {
        var owner = window.Owner;
        var area = SystemParameters.WorkArea;
        return owner == null ? new Vector(area.Left + area.Width / 2, area.Top + area.Height / 2)
          : new Vector(owner.Left + owner.ActualWidth / 2, owner.Top + owner.ActualHeight / 2);
      };
      Action<OwnedDialogPosition> apply = position =>
      {
        if (position == null || updating) return;
        updating = true;
        try
        {
          var center = origin() + position.CenterLocation.Value;
          window.Width = position.Size.Width;
          window.Height = position.Size.Height;
          window.Left = center.X - position.Size.Width / 2;
          window.Top = center.Y - position.Size.Height / 2;
        }
        finally { updating = false; }
      };
      EventHandler store = (sender, args) =>
      {
        if (updating || window.WindowState != WindowState.Normal || double.IsNaN(window.Left) || double.IsNaN(window.Top)) return;
        updating = true;
        var size = new Size(window.ActualWidth, window.ActualHeight);
        var offset = new Vector(window.Left + size.Width / 2, window.Top + size.Height / 2) - origin();
        Logger.Catch(() => property.Value = new OwnedDialogPosition(new PointRelativeToMainWindow {Value = offset}, size));
        updating = false;
      };
      SizeChangedEventHandler sizeChanged = (sender, args) => store(sender, args);
      if (property.HasValue) apply(property.Value);
      property.Change.Advise_HasNew(lifetime, args => apply(args.New));
      lifetime.AddBracket(() => window.LocationChanged += store, () => window.LocationChanged -= store);
      lifetime.AddBracket(() => window.SizeChanged += sizeChanged, () => window.SizeChanged -= sizeChanged);
    }
  }
}
