// Stand-in for the platform's main window: its window handles, the WPF window, grid rows, DPI upkeep, branding and elevation.
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using IWin32Window = System.Windows.Forms.IWin32Window;
using System.Windows.Interop;
using JetBrains.Application.StdApplicationUI;
using JetBrains.DataFlow;

namespace JetBrains.Application.StdApplicationUI
{
  public interface IMainWindow
  {
    IProperty<IWin32Window> PrimaryWindow { get; }
    IProperty<IWin32Window> ActiveWindow { get; }
    ICollectionEvents<IWin32Window> TopLevelWindows { get; }
  }

  // A main window that is one fixed native window: primary, active and the only top-level window.
  public class StaticMainWindow : IMainWindow
  {
    public unsafe StaticMainWindow(Lifetime lifetime, void* hwnd)
    {
      var window = new Win32Window((IntPtr) hwnd);
      PrimaryWindow = new Property<IWin32Window>(lifetime, "StaticMainWindow.PrimaryWindow", window);
      ActiveWindow = new Property<IWin32Window>(lifetime, "StaticMainWindow.ActiveWindow", window);
      TopLevelWindows = new CollectionEvents<IWin32Window>(lifetime, "StaticMainWindow.TopLevelWindows");
      TopLevelWindows.Add(window);
    }

    public IProperty<IWin32Window> PrimaryWindow { get; }
    public IProperty<IWin32Window> ActiveWindow { get; }
    public ICollectionEvents<IWin32Window> TopLevelWindows { get; }

    private sealed class Win32Window : IWin32Window
    {
      public Win32Window(IntPtr handle) { Handle = handle; }
      public IntPtr Handle { get; }
    }
  }
}

namespace JetBrains.UI.StdApplicationUI
{
  public interface IWpfMainWindow
  {
    IProperty<Window> MainWpfWindow { get; }
    IProperty<Window> ActiveWpfWindow { get; }
  }

  public static class MainWindowEx
  {
    public static IntPtr TryGetPrimaryWindowHandle(this IMainWindow mainWindow)
    {
      var window = mainWindow.PrimaryWindow.Value;
      return window == null ? IntPtr.Zero : window.Handle;
    }
  }
}

namespace JetBrains.UI.Extensions
{
  public static class GridEx
  {
    // Adds the child in a new last row: "*" takes the remaining height, null sizes the row to the child.
    public static void AddRowChild(this Grid grid, string height, UIElement child)
    {
      var length = height == null ? GridLength.Auto : (GridLength) new GridLengthConverter().ConvertFromInvariantString(height);
      grid.RowDefinitions.Add(new RowDefinition {Height = length});
      Grid.SetRow(child, grid.RowDefinitions.Count - 1);
      grid.Children.Add(child);
    }
  }
}

namespace JetBrains.Application.UI.Extensions
{
  // Lets FillTabWellMainWindow write StandardPreconditions.ReadonlyToken: a using brings no namespace into scope.
  public static class StandardPreconditions
  {
    public class ReadonlyToken : DataFlow.StandardPreconditions.ReadonlyToken
    {
      public ReadonlyToken(string message) : base(message) {}
    }
  }
}

namespace JetBrains.UI.SrcView.CrossFramework
{
  public static class AvalonHwndSourceDpiCharmer
  {
    // While the lifetime lasts, a DPI change of the window's HwndSource moves a normal window to the rectangle the system suggests, so it keeps its size on screen.
    public static void CharmAvalonWindowLive(Lifetime lifetime, Window window)
    {
      var source = HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle());
      HwndDpiChangedEventHandler handler = (sender, args) =>
      {
        if (window.WindowState != WindowState.Normal) return;
        var rect = args.SuggestedRect;
        var dpi = args.NewDpi;
        window.Left = rect.Left / dpi.DpiScaleX;
        window.Top = rect.Top / dpi.DpiScaleY;
        window.Width = rect.Width / dpi.DpiScaleX;
        window.Height = rect.Height / dpi.DpiScaleY;
      };
      lifetime.AddBracket(() => source.DpiChanged += handler, () => source.DpiChanged -= handler);
    }
  }
}

namespace JetBrains.Application.BuildScript.Application
{
  public interface IWindowBranding
  {
    string CompanyName { get; }
    string ProductDisplayName { get; }
    void SetIconWpf(Window window);
  }
}

namespace JetBrains.Util
{
  public static class ProcessUtil
  {
    // Whether the process runs as an administrator; false where that can't be told.
    public static bool IsRunningElevated()
    {
      try
      {
        using (var identity = WindowsIdentity.GetCurrent())
          return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
