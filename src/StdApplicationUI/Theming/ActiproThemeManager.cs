/*
 * Drives the Actipro theme from a three-valued Theme property. Each change maps the value to an
 * Actipro theme name and a native-themes flag, sets both globally and raises the color-theme
 * event. Elements that report theming awareness are themed one by one. While sync is on, the theme
 * is read from the highest installed DevEnv version at start and, after a delay, after system
 * color changes. Window chrome is added only when enabled in config and the theme is not Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Themes;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Theming;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.Threading;
using JetBrains.UI.Components;
using JetBrains.UI.StdApplicationUI;
using JetBrains.UI.Wpf;
using JetBrains.UI.Wpf.Converters;
using JetBrains.Util;
using JetBrains.Util.DevEnv;
using JetBrains.Util.Interop;
using JetBrains.Util.Logging;
using Microsoft.Win32;
using ThemeManager = JetBrains.Application.UI.Components.Theming.ThemeManager;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Theming
{
  [ShellComponent]
  public class ActiproThemeManager : ThemeManager
  {
    /// <summary>
    /// Last theme name chosen in the CurrentTheme handler; null until that first runs, and reused
    /// for elements themed later.
    /// </summary>
    [CanBeNull] private string myCurrentThemeName;
    private bool myNativeThemesEnabled = false;
    public readonly IProperty<Theme> CurrentTheme;
    /// <summary>
    /// Theme GUIDs read from DevEnv settings and the themes they select. Two entries map to
    /// Default. A GUID not in this map leaves the current theme as it is.
    /// </summary>
    private readonly static Dictionary<Guid, Theme> ourVsThemeMap = new Dictionary<Guid, Theme>
                                                                       {
                                                                         {new Guid("{1ded0138-47ce-435e-84ef-9ec1f439b749}"), Theme.Dark},
                                                                         {new Guid("{a4d6a176-b948-4b29-8c66-53c97a1ed7d0}"), Theme.Default},
                                                                         {new Guid("{a5c004b4-2d4b-494e-bf01-45fc492522c7}"), Theme.Default},
                                                                         {new Guid("{de3dbbcd-f642-433c-8353-8f1df4370aba}"), Theme.Light}
                                                                       };

    /// <summary>
    /// Without themingConfig the theme and sync flags are local properties with defaults (Default,
    /// sync off, chrome off), and the DockSite style is installed. With config, all three follow
    /// the config properties.
    /// </summary>
    public ActiproThemeManager([NotNull] Lifetime lifetime, [NotNull] IThreading threading,
                               [NotNull] IViewable<IThemeColorFiller> fillers,
                               [NotNull] IWpfMainWindow wpfMainWindow, [NotNull] IWindowsHookManager hookManager,
                               [NotNull] PlatformResourceDictionary platformResourceDictionary,
                               [Optional, CanBeNull] IApplicationThemingConfig themingConfig)
      : base(lifetime, threading, fillers)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (threading == null) throw new ArgumentNullException("threading");
      if (fillers == null) throw new ArgumentNullException("fillers");
      if (wpfMainWindow == null) throw new ArgumentNullException("wpfMainWindow");
      if (hookManager == null) throw new ArgumentNullException("hookManager");
      if (platformResourceDictionary == null) throw new ArgumentNullException("platformResourceDictionary");

      var useMainWindowChromeProp = new Property<bool>("UseMainWindowChrome", false);

      IProperty<bool> syncToVsThemeProp;
      if (themingConfig == null)
      {
        CurrentTheme = new Property<Theme>("CurrentTheme", Theme.Default);
        syncToVsThemeProp = new Property<bool>("SyncToVsTheme", false);

        InitDockSiteStyle(lifetime, platformResourceDictionary);
      }
      else
      {
        CurrentTheme = themingConfig.CurrentTheme;
        syncToVsThemeProp = themingConfig.SyncToVsTheme;
        // Chrome is on only when the config asks for it and the theme is not Default; for example
        // true with Dark gives true, but true with Default gives false.
        PropertyBinding.Create2(lifetime, themingConfig.UseMainWindowChrome, themingConfig.CurrentTheme,
          useMainWindowChromeProp, (chrome, theme) => chrome && theme != Theme.Default);
      }

      ThemeCatalogRegistrarBase<ThemesMetroThemeCatalog>.Register();

      // For each non-null main window, a WindowChrome is attached while chrome is on and removed
      // when it turns off or the window is replaced.
      useMainWindowChromeProp.WhenTrue(lifetime, lt => wpfMainWindow.MainWpfWindow.ForEachValue_NotNull(lt, (ltWindow, window) =>
      {
        ltWindow.AddBracket(() => WindowChrome.SetChrome(window, new WindowChrome()),
                            () => WindowChrome.SetChrome(window, null));
      }));

      // Grouping delays each fire by 1500 ms, so a burst of color-change messages leads to a later
      // sync rather than one sync per message.
      mySyncToVsThemeEvent = threading.GroupingEvents.CreateEvent(lifetime, "SyncToVsThemeEvent", TimeSpan.FromMilliseconds(1500), Rgc.Invariant, TrySyncToVsTheme);
      // While sync is on, syncs once at once and listens for WM_SYSCOLORCHANGE; the hook ends when
      // sync turns off.
      syncToVsThemeProp.WhenTrue(lifetime, lt =>
      {
        TrySyncToVsTheme();
        hookManager.AdviseWindowMessage(lt, IntPtr.Zero, WindowsMessages.WM_SYSCOLORCHANGE, false,
          args => mySyncToVsThemeEvent.FireIncoming());
      });
      CurrentTheme.Change.Advise_HasNew(lifetime, args =>
      {
        var newTheme = args.New;
        switch (newTheme)
        {
          case Theme.Default:
          {
            myCurrentThemeName = ThemeName.Default.ToString();
            myNativeThemesEnabled = false;
            break;
          }
          case Theme.Dark:
          {
            myCurrentThemeName = ThemeName.VisualStudioDark.ToString();
            myNativeThemesEnabled = true;
            break;
          }
          case Theme.Light:
          {
            myCurrentThemeName = ThemeName.VisualStudioLight.ToString();
            myNativeThemesEnabled = true;
            break;
          }
          // An unknown value is logged and then treated like Default.
          default:
          {
            Logger.LogError("Unknown color theme {0}.", newTheme);
            myCurrentThemeName = ThemeName.Default.ToString();
            myNativeThemesEnabled = false;
            break;
          }
        }
        // Applies the global Actipro settings before FireColorThemeChanged, so listeners see the
        // new theme.
        ActiproSoftware.Windows.Themes.ThemeManager.AreNativeThemesEnabled = myNativeThemesEnabled;
        ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme = myCurrentThemeName;
        FireColorThemeChanged(true);
      });

      // Under Default, elements keep their own look. Elements that must not follow the color theme
      // get the light theme with native themes off; others get the current theme.
      ThemingAwareChanged.Advise(lifetime, pair =>
      {
        if (CurrentTheme.Value == Theme.Default)
          return;
        var element = pair.First as FrameworkElement;
        if (element == null) return;

        switch (pair.Second)
        {
          case ThemingAwareness.ChangingColorTheme:
            ThemeElement(element, myCurrentThemeName, myNativeThemesEnabled);
            break;
          case ThemingAwareness.NonChangingColorTheme:
            ThemeElement(element, ThemeName.VisualStudioLight.ToString(), false);
            break;
        }
      });
    }

    /// <summary>
    /// Assigned in the constructor before TrySyncToVsTheme can run from the WM_SYSCOLORCHANGE hook.
    /// </summary>
    private readonly GroupingEvent mySyncToVsThemeEvent;

    private void TrySyncToVsTheme()
    {
      var highestInstalledVersion = DevEnvUtil.HighestInstalledVersion;
      // With no version found, or a major version below 11, there is nothing to read, so nothing
      // changes.
      if (highestInstalledVersion == null || highestInstalledVersion.Major < 11)
        return;

      string vsThemeGuid;
      // Version 11 keeps the theme GUID in the registry value CurrentTheme under the version's
      // root key plus \General. Later versions keep it in a settings file whose path may contain
      // variables that are expanded first.
      if (highestInstalledVersion.Major == 11)
      {
        var general = DevEnvUtil.GetRegistryRootKey(highestInstalledVersion) + @"\General";
        vsThemeGuid = Registry.CurrentUser.InWin32()
                              .GetStringValue(general, @"CurrentTheme", new OnError("Vs11Theme", Logger.LogExceptionSilently, false));
      }
      else
      {
        var vssettings = DevEnvUtil.TryGetSettingsFilePath(highestInstalledVersion);
        if (vssettings == null)
          return;
        vsThemeGuid = TryReadVsThemeGuid(DevEnvUtil.ExpandVsVariables(vssettings, highestInstalledVersion));
      }
      Guid themeGuid;
      // A missing or malformed GUID string ends the sync with no change.
      if (!Guid.TryParse(vsThemeGuid, out themeGuid))
        return;
      var newColorTheme = ourVsThemeMap.TryGetValue(themeGuid, CurrentTheme.Value);
      CurrentTheme.Value = newColorTheme;
    }

    /// <summary>
    /// Returns the Id attribute of the first Theme element inside the first FontsAndColors element,
    /// or null when the path does not parse, either element is absent, or reading throws, since
    /// errors are caught silently.
    /// </summary>
    private static string TryReadVsThemeGuid(string vssettingsFile)
    {
      string result = null;
      Logger.CatchSilent(() =>
      {
        var fsPath = FileSystemPath.TryParse(vssettingsFile);
        if (fsPath.IsEmpty)
          return;
        fsPath.ReadStream(stream => XmlReaderEx.ReadXml(
                                      stream,
                                      reader =>
                                      {
                                        if (reader.ReadToFollowing(@"FontsAndColors") &&
                                          reader.ReadToDescendant(@"Theme"))
                                        {
                                          result = reader.GetAttribute(@"Id");
                                        }
                                      }));
      });
      return result;
    }

    /// <summary>
    /// Sets the theme on this element alone, not globally. A Window always gets a new WindowChrome
    /// here, whatever the chrome setting.
    /// </summary>
    private static void ThemeElement(FrameworkElement element, string themeName, bool themeNatives)
    {
      ActiproSoftware.Windows.Themes.ThemeManager.SetAreNativeThemesEnabled(element, themeNatives);
      ActiproSoftware.Windows.Themes.ThemeManager.SetTheme(element, themeName);

      var window = element as Window;
      if (window != null)
      {
        WindowChrome.SetChrome(window, new WindowChrome());
      }
    }

    /// <summary>
    /// Builds a DockSite style on top of the existing DockSite style that only overrides
    /// Background. The background is bound to a live theme color through the path "Value.WpfColor"
    /// and turned into a brush. The style is merged into the platform resources for the lifetime.
    /// </summary>
    private void InitDockSiteStyle(Lifetime lifetime, PlatformResourceDictionary platformResourceDictionary)
    {
      var dockSiteBackground = CreateLiveColor(lifetime, ThemeColor.ActiProDockSiteBackground);
      var colorPath = nameof.Property(() => dockSiteBackground.Value) + "." + nameof.Property(() => dockSiteBackground.Value.WpfColor);
      var sourceStyle = new Style(typeof (DockSite))
                          {
                            BasedOn = (Style) System.Windows.Application.Current.FindResource(typeof (DockSite))
                          };
      sourceStyle.Setters.Add(new Setter(Control.BackgroundProperty,
                                         new Binding
                                           {
                                             Source = dockSiteBackground, Path = new PropertyPath(colorPath),
                                             Converter = new ColorToBrushConverter()
                                           }));

      var dockSiteDictionary = new ResourceDictionary {{typeof (DockSite), sourceStyle}};
      platformResourceDictionary.PlatformResources.MergedDictionaries.Add(lifetime, dockSiteDictionary);
    }
  }
}
