/*
 * Wraps one WPF window as the tab-well main window and exposes it through the main-window
 * interfaces. The window property is read-only and never changes. The Win32-level windows come
 * from a StaticMainWindow built on the window's native handle. CanActivate is a read-only flag
 * that only this class can set, and it turns true once the window has been visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Environment;
using JetBrains.Application.StdApplicationUI;
using JetBrains.DataFlow;
using JetBrains.DataFlow.StandardPreconditions;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow
{
  public class WpfTabWellMainWindow : ITabWellMainWindow
  {
    private readonly StaticMainWindow myMainWindow;
    private readonly IProperty<Window> myWpfWindow;
    private readonly IProperty<ContentPresenter> myContentPresenter;
    private readonly IProperty<bool> myCanActivate;
    /// <summary>
    /// The only token that can write myCanActivate, so outside callers can read the flag but never
    /// set it.
    /// </summary>
    private readonly ReadonlyToken myCanActivateToken;

    public unsafe WpfTabWellMainWindow([NotNull] Lifetime lifetime, [NotNull] Window window)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (window == null) throw new ArgumentNullException("window");

      // Made read-only, so MainWpfWindow keeps this one window for the whole lifetime.
      myWpfWindow = new Property<Window>(lifetime, "MainWindow", window)
        .EnsureReadonly(new ReadonlyToken("The window must not change."));

      // Has no initial value and stays writable, so other code supplies the presenter.
      myContentPresenter = new Property<ContentPresenter>(lifetime, "ContentPresenter");

      myCanActivateToken = new ReadonlyToken("You cannot change CanActivate flag.");
      myCanActivate = new Property<bool>(lifetime, "CanActivate").EnsureReadonly(myCanActivateToken);

      // EnsureHandle creates the native handle even when the window has not been shown, so the
      // Win32 view works from construction on.
      void* ptr = (void*) new WindowInteropHelper(window).EnsureHandle();
      myMainWindow = new StaticMainWindow(lifetime, ptr);

      // An already visible window is activatable at once; otherwise activation waits for the first
      // time it becomes visible.
      if (window.IsVisible)
      {
        myCanActivate.SetValue(true, myCanActivateToken);
      }
      else
      {
        window.IsVisibleChanged += OnIsVisibleChanged;
      }
    }

    /// <summary>
    /// Acts only on a change to visible, then unsubscribes, so CanActivate goes from false to true
    /// at most once and never back.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      if ((bool) args.NewValue)
      {
        myCanActivate.SetValue(true, myCanActivateToken);
        myWpfWindow.Value.IsVisibleChanged -= OnIsVisibleChanged;
      }
    }

    #region IMainWindow

    IProperty<System.Windows.Forms.IWin32Window> IMainWindow.PrimaryWindow
    {
      get { return myMainWindow.PrimaryWindow; }
    }

    IProperty<System.Windows.Forms.IWin32Window> IMainWindow.ActiveWindow
    {
      get { return myMainWindow.ActiveWindow; }
    }

    ICollectionEvents<System.Windows.Forms.IWin32Window> IMainWindow.TopLevelWindows
    {
      get { return myMainWindow.TopLevelWindows; }
    }

    #endregion

    #region IWpfMainWindow

    IProperty<Window> IWpfMainWindow.MainWpfWindow
    {
      get { return myWpfWindow; }
    }

    /// <summary>
    /// Returns the same property as MainWpfWindow, so the active WPF window is always the main one.
    /// </summary>
    IProperty<Window> IWpfMainWindow.ActiveWpfWindow
    {
      get { return myWpfWindow; }
    }

    #endregion

    #region ITabWellMainWindow

    IProperty<ContentPresenter> ITabWellMainWindow.ContentPresenter
    {
      get { return myContentPresenter; }
    }

    IProperty<bool> ITabWellMainWindow.CanActivate
    {
      get { return myCanActivate; }
    }

    #endregion
  }

  /// <summary>
  /// The environment component creates a new, unshown Window and passes it to the base constructor.
  /// </summary>
  [EnvironmentComponent]
  public class WpfTabWellMainWindowComponent : WpfTabWellMainWindow, IHideImplementation<NullMainWindow>
  {
    public WpfTabWellMainWindowComponent([NotNull] Lifetime lifetime,
      [NotNull] ApplicationShutdownRequests shutdowner, IWindowBranding branding = null)
      : base(lifetime, new Window())
    { }
  }
}
