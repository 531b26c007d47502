// Stand-in for the platform's status bar: its indicators and visibility, a live WPF view per indicator, and the standalone status bar control.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.StdApplicationUI.StatusBars;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.UI.Controls;

namespace JetBrains.Application.StdApplicationUI.StatusBars
{
  public interface IStatusBarIndicator
  {
    IProperty<string> Text { get; }
  }

  public interface IStatusBar
  {
    ICollectionEvents<IStatusBarIndicator> Indicators { get; }
    IProperty<bool> IsVisible { get; }
  }

  [ShellComponent]
  public class StatusBarComponent : IStatusBar
  {
    public StatusBarComponent(Lifetime lifetime)
    {
      Indicators = new CollectionEvents<IStatusBarIndicator>(lifetime, "StatusBar.Indicators");
      IsVisible = new Property<bool>(lifetime, "StatusBar.IsVisible");
    }

    public ICollectionEvents<IStatusBarIndicator> Indicators { get; }
    public IProperty<bool> IsVisible { get; }
  }
}

namespace JetBrains.Application.UI.PopupLayout
{
  // Where popups of the main window are placed; the status bar takes it for popups of its indicators.
  public interface IMainWindowPopupWindowContext {}

  [ShellComponent]
  public class MainWindowPopupWindowContext : IMainWindowPopupWindowContext {}
}

namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  // The popup menus; the status bar takes them for menus of its indicators.
  [ShellComponent]
  public class JetPopupMenus {}
}

namespace JetBrains.UI.Controls
{
  public static class AvalonStatusBarShim
  {
    // Keeps one view per indicator in the views, for as long as the indicator and the lifetime last. The popup, hook and theming services are for indicators with menus, which none has here.
    public static void ConvertIndicatorsIntoViewsLive(Lifetime lifetime, IViewable<IStatusBarIndicator> indicators, ListEvents<IndicatorView> views,
      IMainWindowPopupWindowContext popupContext, JetPopupMenus jetPopupMenus, IWindowsHookManager hookManager, ITheming theming)
    {
      indicators.View(lifetime, (lt, indicator) =>
      {
        var view = new IndicatorView(lt, indicator);
        lt.AddBracket(() => views.Add(view), () => views.Remove(view));
      });
    }

    // A status bar item that shows the indicator's text while the lifetime lasts.
    public class IndicatorView : StatusBarItem
    {
      public IndicatorView(Lifetime lifetime, IStatusBarIndicator indicator)
      {
        indicator.Text.FlowInto(lifetime, this, ContentProperty);
      }
    }
  }
}

namespace JetBrains.Standalone.Shell.StdApplicationUI.StatusBar
{
  // Shows the Views of its StandaloneStatusBarAutomation data context, while IsVisible.
  public class StandaloneStatusBarView : System.Windows.Controls.Primitives.StatusBar
  {
    public StandaloneStatusBarView()
    {
      SetBinding(ItemsSourceProperty, new Binding("Views"));
      SetBinding(VisibilityProperty, new Binding("IsVisible") {Converter = new BooleanToVisibilityConverter()});
    }
  }

  public class StandaloneStatusBarAutomation : INotifyPropertyChanged
  {
    private readonly IStatusBar myStatusBar;

    // No lifetime is given: the views and the status bar end these subscriptions with their own lifetimes.
    public StandaloneStatusBarAutomation(IStatusBar statusBar, ListEvents<AvalonStatusBarShim.IndicatorView> views, ITheming theming)
    {
      myStatusBar = statusBar;
      views.View(Lifetime.Eternal, (lt, view) => lt.AddBracket(() => Views.Add(view), () => Views.Remove(view)));
      statusBar.IsVisible.Change.Advise(Lifetime.Eternal, _ => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisible")));
    }

    public ObservableCollection<AvalonStatusBarShim.IndicatorView> Views { get; } = new ObservableCollection<AvalonStatusBarShim.IndicatorView>();
    public bool IsVisible => myStatusBar.IsVisible.Value;
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
