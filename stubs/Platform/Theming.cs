// Stand-in for the platform's theming: the theme manager base with its live colours, theme settings, platform resources, and the Visual Studio lookups in the registry.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Interop;
using Microsoft.Win32;
using JetBrains.Util.Logging;

namespace JetBrains.Application.UI.Theming
{
  public enum Theme { Default, Dark, Light }

  public interface IApplicationThemingConfig
  {
    IProperty<Theme> CurrentTheme { get; }
    IProperty<bool> SyncToVsTheme { get; }
    IProperty<bool> UseMainWindowChrome { get; }
  }
}

namespace JetBrains.Application.UI.Components.Theming
{
  public interface ITheming {}

  public enum ThemingAwareness { ChangingColorTheme, NonChangingColorTheme }

  public enum ThemeColor { ActiProDockSiteBackground }

  public struct ThemedColor
  {
    public ThemedColor(Color color) { WpfColor = color; }
    public Color WpfColor { get; }
  }

  public interface IThemeColorFiller
  {
    // Sets the colours it knows for the current colour theme.
    void FillColors(IDictionary<ThemeColor, Color> colors);
  }

  // The colour fillers that are components, handed to the theme manager.
  [ShellComponent]
  public class ThemeColorFillers : CollectionEvents<IThemeColorFiller>
  {
    public ThemeColorFillers(Lifetime lifetime, IEnumerable<IThemeColorFiller> fillers) : base(lifetime, "ThemeColorFillers")
    {
      foreach (var filler in fillers) Add(filler);
    }
  }

  public class ThemeManager : ITheming
  {
    private readonly List<IThemeColorFiller> myFillers = new List<IThemeColorFiller>();
    private readonly Signal<bool> myColorThemeChanged;

    public ThemeManager(Lifetime lifetime, IThreading threading, IViewable<IThemeColorFiller> fillers)
    {
      ThemingAwareChanged = new Signal<Pair<object, ThemingAwareness>>(lifetime);
      myColorThemeChanged = new Signal<bool>(lifetime);
      fillers.View(lifetime, (lt, filler) => lt.AddBracket(() => myFillers.Add(filler), () => myFillers.Remove(filler)));
    }

    // An element and how it takes the colour theme, as elements announce it.
    public ISignal<Pair<object, ThemingAwareness>> ThemingAwareChanged { get; }

    // The colour as the fillers give it, filled again on every colour theme change; WPF bindings see each new value.
    public IProperty<ThemedColor> CreateLiveColor(Lifetime lifetime, ThemeColor color)
    {
      var property = new LiveColor(lifetime, "ThemeManager.LiveColor." + color) {Value = GetColor(color)};
      myColorThemeChanged.Advise(lifetime, _ => property.Value = GetColor(color));
      return property;
    }

    public void FireColorThemeChanged(bool changed) => myColorThemeChanged.Fire(changed);

    // Without a filler for it, a colour is the system's control colour.
    private ThemedColor GetColor(ThemeColor color)
    {
      var colors = new Dictionary<ThemeColor, Color>();
      foreach (var filler in myFillers) filler.FillColors(colors);
      return new ThemedColor(colors.TryGetValue(color, out var result) ? result : SystemColors.ControlColor);
    }

    private sealed class LiveColor : Property<ThemedColor>, INotifyPropertyChanged
    {
      public LiveColor(Lifetime lifetime, string id) : base(lifetime, id)
      {
        Change.Advise(lifetime, _ => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")));
      }

      public event PropertyChangedEventHandler PropertyChanged;
    }
  }
}

namespace JetBrains.UI.Wpf
{
  public interface IPlatformResourceDictionary
  {
    ResourceDictionary PlatformResources { get; }
  }

  // The resources shared by the platform's windows.
  [ShellComponent]
  public class PlatformResourceDictionary : IPlatformResourceDictionary
  {
    public ResourceDictionary PlatformResources { get; } = new ResourceDictionary();
  }

  public static class MergedDictionariesEx
  {
    // Merges the dictionary in for the lifetime.
    public static void Add(this Collection<ResourceDictionary> dictionaries, Lifetime lifetime, ResourceDictionary dictionary)
    {
      lifetime.AddBracket(() => dictionaries.Add(dictionary), () => dictionaries.Remove(dictionary));
    }
  }
}

namespace JetBrains.UI.Wpf.Converters
{
  public class ColorToBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Color ? new SolidColorBrush((Color) value) : null;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (value as SolidColorBrush)?.Color;
  }
}

namespace JetBrains.UI.Components
{
  public static class nameof
  {
    // The name of the member the expression ends in: () => a.B gives "B".
    public static string Property<T>(Expression<Func<T>> member) => ((MemberExpression) member.Body).Member.Name;
  }
}

namespace JetBrains.Util.Interop
{
  // What a registry read does on failure: logs the exception under the id, and rethrows it if asked.
  public sealed class OnError
  {
    public readonly string Id;
    public readonly Action<Exception> Log;
    public readonly bool Rethrow;

    public OnError(string id, Action<Exception> log, bool rethrow)
    {
      Id = id;
      Log = log;
      Rethrow = rethrow;
    }
  }

  // A registry hive read through its 32-bit view, where 32-bit programs such as Visual Studio write.
  public sealed class Win32RegistryHive
  {
    private readonly RegistryKey myHive;
    public Win32RegistryHive(RegistryKey hive) { myHive = hive; }

    // The string value, or null where the key or value is missing or the registry can't be read.
    public string GetStringValue(string keyPath, string valueName, OnError onError) => Read(keyPath, key => key.GetValue(valueName) as string, onError);

    public string[] GetSubKeyNames(string keyPath, OnError onError) => Read(keyPath, key => key.GetSubKeyNames(), onError) ?? new string[0];

    private T Read<T>(string keyPath, Func<RegistryKey, T> read, OnError onError) where T : class
    {
      try
      {
        // "HKEY_CURRENT_USER" names RegistryHive.CurrentUser, and so on.
        var name = (RegistryHive) Enum.Parse(typeof(RegistryHive), myHive.Name.Substring("HKEY_".Length).Replace("_", ""), true);
        using (var hive = RegistryKey.OpenBaseKey(name, RegistryView.Registry32))
        using (var key = hive.OpenSubKey(keyPath))
          return key == null ? null : read(key);
      }
      catch (Exception e)
      {
        onError.Log(new InvalidOperationException(onError.Id + ": cannot read " + keyPath, e));
        if (onError.Rethrow) throw;
        return null;
      }
    }
  }

  public static class RegistryEx
  {
    public static Win32RegistryHive InWin32(this RegistryKey hive) => new Win32RegistryHive(hive);
  }
}

namespace JetBrains.Util.DevEnv
{
  public static class DevEnvUtil
  {
    private const string VisualStudioKey = @"Software\Microsoft\VisualStudio\";
    private static readonly OnError ourOnError = new OnError("DevEnvUtil", Logger.LogExceptionSilently, false);

    // The newest Visual Studio registered with an install folder; null where there is none or no registry.
    public static Version HighestInstalledVersion =>
      Registry.LocalMachine.InWin32().GetSubKeyNames(VisualStudioKey, ourOnError)
        .Where(name => Version.TryParse(name, out _) && Registry.LocalMachine.InWin32().GetStringValue(VisualStudioKey + name, "InstallDir", ourOnError) != null)
        .Select(Version.Parse).Max();

    // The version's key under HKEY_CURRENT_USER.
    public static string GetRegistryRootKey(Version version) => VisualStudioKey + version.ToString(2);

    // The settings file that the version saves to, with its variables unexpanded; null if none is set.
    public static string TryGetSettingsFilePath(Version version)
    {
      var path = Registry.CurrentUser.InWin32().GetStringValue(GetRegistryRootKey(version) + @"\Profile", "AutoSaveFile", ourOnError);
      return string.IsNullOrEmpty(path) ? null : path;
    }

    // Replaces %vsspv_visualstudio_dir% with the version's documents folder, then the environment variables.
    public static string ExpandVsVariables(string path, Version version)
    {
      var location = Registry.CurrentUser.InWin32().GetStringValue(GetRegistryRootKey(version), "VisualStudioLocation", ourOnError);
      if (location != null)
        path = Regex.Replace(path, "%vsspv_visualstudio_dir%", match => location, RegexOptions.IgnoreCase);
      return System.Environment.ExpandEnvironmentVariables(path);
    }
  }
}

namespace JetBrains.Util
{
  public static class XmlReaderEx
  {
    public static void ReadXml(Stream stream, Action<XmlReader> read)
    {
      using (var reader = XmlReader.Create(stream, new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore}))
        read(reader);
    }
  }
}
