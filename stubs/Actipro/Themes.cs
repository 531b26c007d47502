// Stand-in for the theme manager: registered theme palettes applied as background/foreground, native-theme flag and window chrome.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Themes
{
  public enum ThemeName { Default, VisualStudioDark, VisualStudioLight }

  public static class ThemeManager
  {
    internal static readonly Dictionary<string, Color[]> Palettes = new Dictionary<string, Color[]>();
    private static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager),
      new PropertyMetadata(null, OnThemeChanged));
    private static readonly DependencyProperty AreNativeThemesEnabledProperty = DependencyProperty.RegisterAttached("AreNativeThemesEnabled", typeof(bool), typeof(ThemeManager));
    private static string ourCurrentTheme;

    /// <summary>
    /// Stored but never read in this stub, unlike Actipro, where it lets native WPF controls take
    /// on the current theme.
    /// </summary>
    public static bool AreNativeThemesEnabled { get; set; }

    // Applies the theme to every window of the application.
    public static string CurrentTheme
    {
      get => ourCurrentTheme;
      set
      {
        ourCurrentTheme = value;
        if (Application.Current == null) return;
        foreach (Window w in Application.Current.Windows) SetTheme(w, value);
      }
    }

    public static void SetTheme(DependencyObject obj, string value) => obj.SetValue(ThemeProperty, value);
    public static void SetAreNativeThemesEnabled(DependencyObject obj, bool value) => obj.SetValue(AreNativeThemesEnabledProperty, value);

    // A registered theme sets the control's background and foreground; any other name restores the defaults.
    private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is Control c)) return;
      // A theme here only sets a control's background and foreground brushes from two palette
      // colors. Actipro's themes instead supply full styles and brushes for the controls.
      if (e.NewValue is string name && Palettes.TryGetValue(name, out var p))
      {
        c.Background = new SolidColorBrush(p[0]);
        c.Foreground = new SolidColorBrush(p[1]);
      }
      else
      {
        c.ClearValue(Control.BackgroundProperty);
        c.ClearValue(Control.ForegroundProperty);
      }
    }
  }

  public abstract class ThemeCatalogRegistrarBase<T> where T : IDictionary<string, Color[]>, new()
  {
    private static bool ourRegistered;

    public static void Register()
    {
      if (ourRegistered) return;
      ourRegistered = true;
      foreach (var p in new T()) ThemeManager.Palettes[p.Key] = p.Value;
    }
  }

  // Theme name to {background, foreground}.
  public sealed class ThemesMetroThemeCatalog : Dictionary<string, Color[]>
  {
    public ThemesMetroThemeCatalog()
    {
      Add(nameof(ThemeName.VisualStudioDark), new[] {Color.FromRgb(0x2D, 0x2D, 0x30), Color.FromRgb(0xF1, 0xF1, 0xF1)});
      Add(nameof(ThemeName.VisualStudioLight), new[] {Color.FromRgb(0xEE, 0xEE, 0xF2), Color.FromRgb(0x1E, 0x1E, 0x1E)});
    }
  }

  public class WindowChrome
  {
    private static readonly DependencyProperty ChromeProperty = DependencyProperty.RegisterAttached("Chrome", typeof(WindowChrome), typeof(WindowChrome));

    public static void SetChrome(Window window, WindowChrome chrome) => window.SetValue(ChromeProperty, chrome);
  }
}
