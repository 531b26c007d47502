// Stand-in for the platform's Win32 interop and focus helpers: user32 calls, window styles, screen rectangles and points, the frame focus helper.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using JetBrains.Interop.WinApi;

namespace JetBrains.Interop.WinApi
{
  [Flags]
  public enum WindowStyles : uint { WS_CHILD = 0x40000000 }

  public static class User32Dll
  {
    [DllImport("user32.dll")]
    public static extern unsafe bool SetForegroundWindow(void* hwnd);

    [DllImport("user32.dll")]
    public static extern unsafe bool BringWindowToTop(void* hwnd);

    public static class Helpers
    {
      private struct RECT { public int Left, Top, Right, Bottom; }

      [DllImport("user32.dll")]
      private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

      [DllImport("user32.dll")]
      public static extern IntPtr GetParent(IntPtr hwnd);

      // The window's bounds in screen pixels; empty if the window can't be read.
      public static System.Drawing.Rectangle GetWindowRect(IntPtr hwnd)
      {
        RECT r;
        return GetWindowRect(hwnd, out r) ? System.Drawing.Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom) : System.Drawing.Rectangle.Empty;
      }
    }
  }
}

namespace JetBrains.UI.Interop
{
  public static class Helpers
  {
    private const int GWL_STYLE = -16;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hwnd, int index);

    public static WindowStyles GetWindowStyle(IntPtr hwnd) => (WindowStyles) GetWindowLong(hwnd, GWL_STYLE);
  }
}

namespace JetBrains.Util
{
  public static class Rects
  {
    public static System.Drawing.Point GetCenter(System.Drawing.Rectangle rect) => new System.Drawing.Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
  }
}

namespace JetBrains.Application.UI.CrossFramework
{
  public static class SizeAndLength
  {
    // The device point as a WPF point taken at 96 DPI, unit for unit, as screen-point methods like PointFromScreen expect.
    public static Point ToAvalonPoint96(System.Drawing.Point point) => new Point(point.X, point.Y);
  }
}

namespace JetBrains.UI.Extensions
{
  public static class AvalonEx
  {
    // The screen point in the element's coordinates; null while the element is not shown in a window.
    public static Point? TryPointFromScreen(UIElement element, Point screenPoint)
    {
      if (PresentationSource.FromVisual(element) == null) return null;
      return element.PointFromScreen(screenPoint);
    }
  }
}

namespace JetBrains.Application.UI.WindowManagement
{
  public abstract class FrameFocusHelper
  {
    // Runs nested, then gives the focus back to the frame that had it.
    public abstract void KeepCurrentFrame(Action nested);
  }
}
