// Stand-in for the platform's WPF action bars: data rules on elements, the popup menu, menu and toolbar of an action group, actions over routed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.UI.Extensions;
using ActionSeparator = JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu.Separator;
using JetBrains.Util.Logging;

namespace JetBrains.Application.UI.UIAutomation
{
  /// <summary>
  /// This stub holds only a WPF element, whereas the platform's EitherControl can wrap either a WPF
  /// element or a Windows Forms control.
  /// </summary>
  public struct EitherControl
  {
    public EitherControl(UIElement wpf) { Wpf = wpf; }

    public UIElement Wpf { get; }

    public static explicit operator EitherControl(UIElement element) => new EitherControl(element);
  }
}

namespace JetBrains.UI.Extensions
{
  public static class DataRulesEx
  {
    private static readonly DependencyProperty DataRulesProperty =
      DependencyProperty.RegisterAttached("DataRules", typeof(List<DataRule>), typeof(DataRulesEx));

    public static void AddDataRule<T>(this DependencyObject element, Lifetime lifetime, string id, DataConstant<T> constant, T value)
    {
      element.AddDataRule(lifetime, id, constant, ctx => value);
    }

    public static void AddDataRule<T>(this DependencyObject element, Lifetime lifetime, string id, DataConstant<T> constant, Func<IDataContext, T> getValue)
    {
      var rules = (List<DataRule>)element.GetValue(DataRulesProperty);
      if (rules == null)
        element.SetValue(DataRulesProperty, rules = new List<DataRule>());
      var rule = new DataRule(constant, ctx => getValue(ctx));
      lifetime.AddBracket(() => rules.Add(rule), () => rules.Remove(rule));
    }

    // The rules of the element and of its ancestors (logical parent, else visual), nearest first.
    public static IList<DataRule> GetDataRulesUpwards(DependencyObject element)
    {
      var result = new List<DataRule>();
      for (var d = element; d != null; d = LogicalTreeHelper.GetParent(d) ?? (d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : null))
        if (d.GetValue(DataRulesProperty) is List<DataRule> rules)
          result.AddRange(rules);
      return result;
    }
  }
}

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public interface IActionBarManager
  {
    ActionManager ActionManager { get; }
    void ShowPopupMenu(Lifetime lifetime, IThreading threading, IActionGroupDef group, Func<IList<DataRule>> dataRules, Point screenPoint);
    // Replaces the control's items with the group's shown actions, for a context read once from the rules.
    void FillItems(ItemsControl control, IActionGroupDef group, Func<IList<DataRule>> dataRules);
  }

  public class ActionManager
  {
    public ActionDefs Defs { get; } = new ActionDefs();
    public DataContexts DataContexts { get; } = new DataContexts();
  }

  public class DataContexts
  {
    public FindDataRules FindDataRules { get; } = new FindDataRules();
  }

  public class FindDataRules
  {
    public IList<DataRule> FindDataRulesInControl(EitherControl control) => DataRulesEx.GetDataRulesUpwards(control.Wpf);
  }

  [ShellComponent]
  public class ActionBarManager : IActionBarManager
  {
    public ActionManager ActionManager { get; } = new ActionManager();

    // A context menu at the screen point; it closes when the lifetime ends, and its own lifetime ends when it closes.
    public void ShowPopupMenu(Lifetime lifetime, IThreading threading, IActionGroupDef group, Func<IList<DataRule>> dataRules, Point screenPoint)
    {
      // The point is in device pixels, the menu's offsets in device-independent units.
      var source = System.Windows.Application.Current?.MainWindow == null ? null : PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
      if (source?.CompositionTarget != null) screenPoint = source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
      var menu = new ContextMenu { Placement = PlacementMode.AbsolutePoint, HorizontalOffset = screenPoint.X, VerticalOffset = screenPoint.Y };
      FillItems(menu, group, dataRules);
      if (menu.Items.Count == 0)
        return;
      var popup = Lifetimes.Define(lifetime, "ActionBarManager.PopupMenu");
      menu.Closed += (s, e) => threading.Queue(popup.Lifetime, "ActionBarManager.PopupMenuClosed", popup.Terminate);
      popup.Lifetime.AddBracket(() => menu.IsOpen = true, () => menu.IsOpen = false);
    }

    // Separators go only between shown items, one at most.
    public void FillItems(ItemsControl control, IActionGroupDef group, Func<IList<DataRule>> dataRules)
    {
      var context = new DataRulesContext(dataRules());
      control.Items.Clear();
      bool separate = false;
      foreach (var def in Flatten(group))
      {
        if (def.Handler is ActionSeparator)
        {
          separate = control.Items.Count > 0;
          continue;
        }
        var item = CreateItem(control, def, context);
        if (item == null)
          continue;
        if (separate)
          control.Items.Add(new System.Windows.Controls.Separator());
        separate = false;
        control.Items.Add(item);
      }
    }

    // The group's members, an embedded group's members standing in its place.
    private static IEnumerable<IActionDef> Flatten(IActionGroupDef group)
    {
      return group.Members.SelectMany(m => m is IActionGroupDef g && g.InsertStyles == ActionGroupInsertStyles.Embedded ? Flatten(g) : new[] {m});
    }

    // A button (toolbar) or menu item for an action that Update leaves shown.
    private static Control CreateItem(ItemsControl control, IActionDef def, IDataContext context)
    {
      var action = def.Handler as IExecutableAction;
      var presentation = new ActionPresentation {Visible = true, Enabled = true, Text = def.Text};
      if (action == null || !action.Update(context, presentation, () => false) || !presentation.Visible)
        return null;
      RoutedEventHandler click = (s, e) => Logger.Catch(() => action.Execute(context, () => { }));
      if (control is ToolBar)
      {
        var button = new Button {Content = presentation.Text, IsEnabled = presentation.Enabled};
        button.Click += click;
        return button;
      }
      var menuItem = new MenuItem {Header = presentation.Text, IsEnabled = presentation.Enabled};
      menuItem.Click += click;
      return menuItem;
    }

    // Fills a menu or toolbar with the group's actions, for the data rules around it, each time it is loaded.
    internal static void FillOnLoaded(IActionBarManager barman, ItemsControl control, string actionGroupId)
    {
      var group = (IActionGroupDef)barman.ActionManager.Defs.GetActionDefById(actionGroupId);
      control.Loaded += (s, e) => Logger.Catch(() => barman.FillItems(control, group,
        () => barman.ActionManager.DataContexts.FindDataRules.FindDataRulesInControl((EitherControl)control)));
    }
  }

  public class ActionMenuAutomationFocusedControlScope : Menu
  {
    public ActionMenuAutomationFocusedControlScope(IActionBarManager barman, string actionGroupId)
    {
      ActionBarManager.FillOnLoaded(barman, this, actionGroupId);
    }
  }

  public class ActionBarAutomationFocusedControlScope : ToolBar
  {
    public ActionBarAutomationFocusedControlScope(IActionBarManager barman, string actionGroupId)
    {
      ActionBarManager.FillOnLoaded(barman, this, actionGroupId);
    }
  }
}

namespace JetBrains.Standalone.Shell.ActionManagement
{
  // An action over a routed command, aimed at the element GetRoutedElement picks from the context.
  public abstract class RoutedCommandActionHandler : IExecutableAction, INeedMainThreadToUpdateAction
  {
    private readonly RoutedCommand myCommand;
    private readonly bool myHideWhenDisabled;

    protected RoutedCommandActionHandler(RoutedCommand command, bool hideWhenDisabled)
    {
      myCommand = command;
      myHideWhenDisabled = hideWhenDisabled;
    }

    protected abstract UIElement GetRoutedElement(IDataContext context);

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var target = GetRoutedElement(context);
      bool enabled = target != null && myCommand.CanExecute(null, target);
      presentation.Enabled = enabled;
      presentation.Visible = enabled || !myHideWhenDisabled;
      return enabled;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var target = GetRoutedElement(context);
      if (target != null && myCommand.CanExecute(null, target))
        myCommand.Execute(null, target);
    }
  }
}
