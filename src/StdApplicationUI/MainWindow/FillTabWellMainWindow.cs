/*
 * Builds the content of the standalone application's single WPF main window at startup: a grid
 * holding an optional main menu, an optional toolbar, the dock site and a status bar. Menu and
 * toolbar visibility and content follow properties seeded from the one application trait, if there
 * is exactly one. Window state and position are read from layout settings, saved back on each
 * change and bound to the WPF window. Everything is tied to the component lifetime, which clears
 * the content and hides the window on termination. Showing the window waits for an idle dispatcher
 * pass, after which the splash screen is hidden and the window brought forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.Parts;
using JetBrains.Application.Settings;
using JetBrains.Application.StdApplicationUI.StatusBars;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Application.UI.Extensions;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Settings;
using JetBrains.Interop.WinApi;
using JetBrains.Annotations;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.DataFlow;
using JetBrains.Standalone.Shell.StdApplicationUI.StatusBar;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.UI.Controls;
using JetBrains.UI.Extensions;
using JetBrains.UI.Settings;
using JetBrains.UI.SrcView.CrossFramework;
using JetBrains.UI.SrcView.Application.Env;
using JetBrains.UI.StdApplicationUI;
using JetBrains.UI.Wpf;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow
{
  [ShellComponent(Requirement = InstantiationRequirement.Application)]
  public class FillTabWellMainWindow
  {
    public unsafe FillTabWellMainWindow(
      Lifetime lifetime,
      ITabWellMainWindow mainwin,
      IActionBarManager barman,
      IStatusBar statusbar,
      IMainWindowPopupWindowContext mainWindowPopupWindowContext,
      JetPopupMenus jetPopupMenus,
      IWindowsHookManager windowsHookManager,
      IActiProDockSiteProvider dockSiteProvider,
      LayoutSettingsManager layoutSettingsManager,
      IPlatformResourceDictionary platformResourceDictionary,
      ITheming theming,
      [NotNull] IEnumerable<IStandaloneApplicationTrait> applicationTraits,
      IApplicationHost applicationHost,
      IHideSplashScreen hideSplashScreen)
    {
      // Locks the window property so it cannot be replaced later, because every binding below is
      // made against this one window instance.
      mainwin.MainWpfWindow.EnsureReadonly(new StandardPreconditions.ReadonlyToken("The current FillTabWellMainWindow implementation assumes there is only one window."));
      var window = mainwin.MainWpfWindow.Value;

      // The list is built once, so the count checks and Single below do not enumerate the sequence
      // again.
      var traits = applicationTraits.ToList();
      // Several traits are only logged, not thrown, so startup goes on; IsSingle then fails and no
      // trait is used.
      if (traits.HasAtLeast(2))
        Logger.LogException(
          new InvalidOperationException(
            "There's more than one IStandaloneApplicationTrait. A UI application cannot currently have more than one."));
      // With zero or several traits this is null, so both action IDs below start as null and the
      // menu and toolbar stay hidden.
      var trait = traits.IsSingle() ? traits.Single() : null;

      if (window == null)
        throw new InvalidOperationException("The main window of a standalone application must not be NULL.");
      if (window.Content != null)
        throw new InvalidOperationException(
          "There is expected to be no content in the WPF main window yet, as this component solely provides the main window content in a standard standalone application.");

      window.ResizeMode = ResizeMode.CanResizeWithGrip;
      window.Resources = platformResourceDictionary.PlatformResources;
      window.Name = applicationHost.HostProductInfo.ProductTechnicalName + "MainWindow";

      var panel = new Grid();

      var menucontent = new ContentPresenter();
      // While the ID is null the presenter is hidden and its content is null; a non-null ID yields
      // a focus scope built from the action bar manager.
      var menuProperty = new Property<string>(lifetime, "MenuActionID", trait?.MainMenuActionID, true, null);
      menuProperty.CreateIsNotNull(lifetime).FlowIntoVisibility(lifetime, menucontent);
      menuProperty.Select(lifetime, "ToActionMenu",
        actionid => actionid != null ? new ActionMenuAutomationFocusedControlScope(barman, actionid) : null)
        .FlowInto(lifetime, menucontent, ContentPresenter.ContentProperty);
      // Rows are appended in call order, so the layout from top to bottom is menu, toolbar, dock
      // site, status bar.
      panel.AddRowChild(null, menucontent);

      var toolbar = new ContentPresenter();
      var toolbarProperty = new Property<string>(lifetime, "ToolbarActionID", trait?.MainToolbarActionID, true, null);
      toolbarProperty.CreateIsNotNull(lifetime).FlowIntoVisibility(lifetime, toolbar);
      toolbarProperty.Select(lifetime, "ToActionBarData",
        actionid => actionid != null ? new ActionBarAutomationFocusedControlScope(barman, actionid) : null)
        .FlowInto(lifetime, toolbar, ContentPresenter.ContentProperty);
      panel.AddRowChild(null, toolbar);

      var contentPresenter = new ContentPresenter {Content = dockSiteProvider.CreateDockSite(lifetime).Value};
      // Only the dock site row gets star height, so it takes the space the other rows leave.
      panel.AddRowChild("*", contentPresenter);

      // Publishes the dock site presenter through the main window interface for the lifetime.
      mainwin.ContentPresenter.SetValue(lifetime, contentPresenter);

      // The shim fills this list from the status bar's indicators and keeps it up to date; the
      // same list feeds the status bar view's data context.
      var indicators = new ListEvents<AvalonStatusBarShim.IndicatorView>(lifetime, "ASBS.IndicatorViews");

      AvalonStatusBarShim.ConvertIndicatorsIntoViewsLive(lifetime, statusbar.Indicators, indicators, mainWindowPopupWindowContext,
        jetPopupMenus, windowsHookManager, theming);
      statusbar.IsVisible.Value = true;
      panel.AddRowChild(null, new StandaloneStatusBarView
      {
        DataContext = new StandaloneStatusBarAutomation(statusbar, indicators, theming)
      });
      window.Content = panel;
      // Detaches the grid from the window when the lifetime terminates.
      lifetime.AddAction(() => window.Content = null);


      // A nested lifetime for the settings-backed properties; it ends no later than the outer
      // lifetime, which stops their save handlers.
      var settingsContextToSaveOnExit =
        Lifetimes.Define(lifetime, "SettingsContextToSaveOnExit").Lifetime;

      var windowStateProperty = GetWindowStateProperty(settingsContextToSaveOnExit, layoutSettingsManager);
      var windowPositionProperty = GetWindowPositionProperty(settingsContextToSaveOnExit, layoutSettingsManager);

      // A saved Minimized state is replaced by Normal plus the default position; both SetValue
      // calls also save through the change handlers.
      if (windowStateProperty.Value == WindowState.Minimized)
      {
        // Looks bad if we restore a minimized window. Just reset window.
        windowStateProperty.SetValue(WindowState.Normal);
        windowPositionProperty.SetValue(layoutSettingsManager.GetDefaultWindowPosition());
      }
      OwnedDialogPosition.BindToSettings(lifetime, windowPositionProperty, window);
      var wpfWindowStateProperty =
        DependencyPropertyWrapper.Create<WindowState>(lifetime, window, Window.WindowStateProperty);
      // Works both ways: the stored state is pushed into the window, and later WPF state changes
      // reach the property, whose handler saves them.
      PropertyBinding.CreateBidirectional(lifetime, windowStateProperty, wpfWindowStateProperty);

      AvalonHwndSourceDpiCharmer.CharmAvalonWindowLive(lifetime, window);

      // ContextIdle defers the show until higher-priority dispatcher work is done; the lifetime
      // check skips it if the component ended in the meantime.
      window.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
      {
        if (lifetime.IsTerminated) return;
        // Shows the window now and hides it when the lifetime terminates.
        lifetime.AddBracket(window.Show, window.Hide);
        hideSplashScreen.HideSplash(() =>
        {
          if (lifetime.IsTerminated) return;

          // The handle is fetched again inside the callback and cast to a raw pointer for the
          // User32 calls that raise the window before it takes focus.
          var handle = (void*) mainwin.TryGetPrimaryWindowHandle();

          User32Dll.SetForegroundWindow(handle);
          User32Dll.BringWindowToTop(handle);
          window.Focus();
        }, mainwin.TryGetPrimaryWindowHandle());
      });
    }

    /// <summary>
    /// The property starts from the stored main window position, and each later change is saved
    /// back to layout settings until the lifetime ends.
    /// </summary>
    private static IProperty<OwnedDialogPosition> GetWindowPositionProperty(Lifetime lifetime, ILayoutSettingsManager layoutSettingsManager)
    {
      var windowPositionProperty =
        new Property<OwnedDialogPosition>(lifetime, "WindowPosition", layoutSettingsManager.GetMainWindowPosition());

      windowPositionProperty.Change.Advise_NoAcknowledgement(lifetime,
        args => layoutSettingsManager.SaveMainWindowPosition(args.New));

      return windowPositionProperty;
    }

    /// <summary>
    /// Same pattern as the position property: it starts from the stored window state and saves each
    /// later change.
    /// </summary>
    private static IProperty<WindowState> GetWindowStateProperty(Lifetime lifetime, ILayoutSettingsManager layoutSettingsManager)
    {
      var windowStateProperty =
        new Property<WindowState>(lifetime, "WindowState", layoutSettingsManager.GetMainWindowState());

      windowStateProperty.Change.Advise_NoAcknowledgement(lifetime,
        args => layoutSettingsManager.SaveMainWindowState(args.New));

      return windowStateProperty;
    }
  }

  /// <summary>
  /// Settings key holding the main window's last position and state; the position entry has a
  /// string default, while the state entry has none.
  /// </summary>
  [SettingsKey(typeof(LayoutSettings), "Main Window Settings of a Standalone Application")]
  public class TabWellMainWindowSettings
  {
    [SettingsEntry("[0,0](1024,768)", "MRU main window position.")]
    public OwnedDialogPosition Position;

    [SettingsEntry(null, "Window state")] public readonly WindowState State;
  }
}
