/*
 * Owns the main window's single Actipro dock site and the docking windows placed in it, and
 * exposes both as lifetime-bound properties. Once CreateDockSite sets the dock site, the
 * constructor's subscription starts tracking the active docking window. It also swaps the stock
 * tab menu for the action-system popup and adds any tool windows created earlier. Each created
 * window gets data rules, a command binding and an attached link to its framed wrapper, which lets
 * ActiveWindow follow ActiveDockingWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionSystem.Actions.CloseAll;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.DataContext;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.DataStructures;
using JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  [ShellComponent]
  public class ActiProDockingManager : IActiProDockingManager, ITabWellDockingManager, IActiProDockSiteProvider
  {
    private readonly IThreading myThreading;
    private readonly ITabWellMainWindow myMainWindow;
    [CanBeNull]
    private readonly IActionBarManager myActionBarManager;
    private readonly IProperty<FramedWindowBase> myActiveWindow;

    private readonly IProperty<DockSite> myDockSite;
    private readonly IProperty<DockingWindow> myActiveDockingWindow;
    /// <summary>
    /// Tool windows created while no dock site existed; the queued registration adds them to the
    /// dock site and then empties this list.
    /// </summary>
    private readonly IList<DockingWindow> myWindowsToRegister = new List<DockingWindow>();
    /// <summary>
    /// Attached property that holds, on each docking window, the framed wrapper created for it; it
    /// defaults to null.
    /// </summary>
    private static readonly DependencyProperty FramedWindowProperty = DependencyProperty.RegisterAttached(
      "FramedWindow",
      typeof (FramedWindowBase),
      typeof (ActiProDockingManager),
      new PropertyMetadata(null));

    public ActiProDockingManager(
      [NotNull] Lifetime lifetime,
      [NotNull] IThreading threading,
      [NotNull] ITabWellMainWindow mainWindow,
      [CanBeNull] IActionBarManager actionBarManager)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (threading == null) throw new ArgumentNullException("threading");
      if (mainWindow == null) throw new ArgumentNullException("mainWindow");

      myThreading = threading;
      myMainWindow = mainWindow;
      myActionBarManager = actionBarManager;

      myDockSite = new Property<DockSite>(lifetime, "ActiProDockingManager.DockSite");
      myActiveDockingWindow = new Property<DockingWindow>(lifetime, "ActiProDockingManager::ActiveDockingWindow");
      // lifeDockSite covers the time this dock site value is current, and every handler below is
      // attached only for that span.
      myDockSite.ForEachValue_NotNull(lifetime, (lifeDockSite, dockSite) =>
      {        
        // When this dock site goes away the active docking window is reset, so it never refers to
        // a window of a dead site.
        lifeDockSite.AddAction(() => myActiveDockingWindow.Value = null);

        EventHandler<DockingWindowEventArgs> activated = (sender, args) => myActiveDockingWindow.Value = args.Window;
        // Clears only if the deactivated window is still the recorded one: if B's activation
        // arrives before A's deactivation, the value stays B.
        EventHandler<DockingWindowEventArgs> deactivated = (sender, args) =>
        {
          var currentActiveDockingWindow = myActiveDockingWindow.Value;
          if (currentActiveDockingWindow != null && currentActiveDockingWindow.Equals(args.Window))
            myActiveDockingWindow.Value = null;
        };

        lifeDockSite.AddBracket(() => dockSite.WindowActivated += activated, () => dockSite.WindowActivated -= activated);
        lifeDockSite.AddBracket(() => dockSite.WindowDeactivated += deactivated, () => dockSite.WindowDeactivated -= deactivated);

        // Applies only to tool and document windows. Their stock menu is cancelled and
        // OpenOptionsMenu is raised on the window itself, where
        // AttachPopupToActiproDockingWindow's binding shows the popup.
        EventHandler<DockingWindowContextMenuEventArgs> windowContextMenu = (sender, args) =>
        {
          if (args.Window is ToolWindow || args.Window is DocumentWindow)
          {
            args.Cancel = true;
            DockingCommands.OpenOptionsMenu.Execute(null, args.Window);
          }
        };

        lifeDockSite.AddBracket(() => dockSite.WindowContextMenu += windowContextMenu, () => dockSite.WindowContextMenu -= windowContextMenu);

        // Runs later on the queue, iterating a copy of the list and clearing it afterwards.
        if (myWindowsToRegister.Any())
          myThreading.Queue(lifeDockSite, "RegisterDockingWindows", () => 
          {
            foreach (var window in myWindowsToRegister.ToArray())
            {
              if (window is ToolWindow)
                dockSite.ToolWindows.Add((ToolWindow)window);
              else if (window is DocumentWindow)
                dockSite.DocumentWindows.Add((DocumentWindow)window);

              window.Activate(myMainWindow.CanActivate.Value);
            }
            myWindowsToRegister.Clear();
          });        
      });

      myActiveWindow = new Property<FramedWindowBase>(lifetime, "ActiProDockingManager::ActiveWindow");

      // ActiveWindow is null both when no docking window is active and when the active one has no
      // framed wrapper.
      myActiveDockingWindow.FlowInto(lifetime, myActiveWindow, GetFramedWindow);
    }

    public IProperty<FramedWindowBase> ActiveWindow
    {
      get { return myActiveWindow;}
    }

    public IProperty<DockSite> DockSite
    {
      get { return myDockSite; }
    }

    public IProperty<DockingWindow> ActiveDockingWindow
    {
      get { return myActiveDockingWindow; }
    }

    /// <summary>
    /// Builds the dock site only when none is set, and setting it triggers the constructor's
    /// subscription. Later calls return the same property and ignore their lifetime.
    /// </summary>
    public IProperty<DockSite> CreateDockSite(Lifetime lifetime)
    {
      if (myDockSite.Value == null)
      {
        var dockSite = new DockSite
                     {
                       UseHostedAutoHidePopups = false,
                       CanDocumentWindowsRaft = true,
                       IsLiveSplittingEnabled = true,
                       Content = new Workspace
                                 {
                                   Content = new TabbedMdiHost
                                             {
                                               Content = new TabbedMdiContainer(),
                                               CanDocumentsCloseOnMiddleClick = true
                                             }
                                 }
                     };

        dockSite.Switcher.MinWidth = 800;
        dockSite.Switcher.MaxWidth = 800;
        myDockSite.SetValue(lifetime, dockSite);
      }

      return myDockSite;
    }

    /// <summary>
    /// Throws if CreateDockSite has not run yet, whereas CreateToolWindow defers instead.
    /// </summary>
    public FramedDocumentWindow CreateDocumentWindow(Lifetime lifetime, string title, string fileName)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (myDockSite.Value == null)
        throw new InvalidOperationException("DockSite is not created yet.");

      DocumentWindow documentWindow = new DocumentWindow(myDockSite.Value)
                                      {
                                        Title = title, 
                                        FileName = fileName
                                      };

      AttachActionSystem(lifetime, documentWindow);

      var result = new FramedDocumentWindow(
        lifetime,
        documentWindow,
        new DockingWindowFrame(lifetime, myThreading, documentWindow));

      SetFramedWindow(documentWindow, result);
      return result;
    }

    public FramedToolWindow CreateToolWindow(Lifetime lifetime, ToolWindowDescriptor descriptor)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (descriptor == null)
        throw new ArgumentNullException("descriptor");

      // Name uses the mangled id, while Tag and the automation id keep the plain StringId.
      var dockingWindow = new ToolWindow
      {
        Name = MangleToolWindowDescriptorStringId(descriptor.Id),
        Tag = descriptor.Id.StringId,
      };

      AttachActionSystem(lifetime, dockingWindow);
      AutomationProperties.SetAutomationId(dockingWindow, descriptor.Id.StringId);

      var result = new FramedToolWindow(
        lifetime,
        dockingWindow,
        new DockingWindowFrame(lifetime, myThreading, dockingWindow));

      SetFramedWindow(dockingWindow, result);

      // Before a dock site exists, the window waits in the list for the constructor's
      // registration; once one exists, it is added at once.
      if (myDockSite.Value == null)
        myWindowsToRegister.Add(dockingWindow);
      else
        myDockSite.Value.ToolWindows.Add(dockingWindow);

      return result;
    }

    /// <summary>
    /// Does nothing until a dock site exists. Focus is requested only if the caller asks for it and
    /// CanActivate is true.
    /// </summary>
    public void ShowWindow(FramedWindowBase framedWindow, bool focus)
    {
      if (myDockSite.Value != null)
      {
        framedWindow.Activate(focus && myMainWindow.CanActivate.Value);
      }
    }

    public void CloseWindow(FramedWindowBase framedWindow)
    {
      framedWindow.Close();
    }

    /// <summary>
    /// Rule ids take the runtime type name as prefix, e.g. ActiProDockingManager::CloseList. The
    /// close list is computed per query, so it reflects the window's current container.
    /// </summary>
    private void AttachActionSystem(Lifetime lifetime, DockingWindow dockingWindow)
    {
      string ruleid = this.GetType().Name;

      dockingWindow.AddDataRule(lifetime, ruleid + "::CloseList",
        UIDataConstants.CloseAllItems, ctx => GetCloseList(dockingWindow));

      dockingWindow.AddDataRule(lifetime, ruleid + "::DockingWindow",
        DockingConstants.DockingWindow, dockingWindow);

      if (myActionBarManager != null)
      {
        AttachPopupToActiproDockingWindow(myActionBarManager, dockingWindow, DockingConstants.ActionGroupId, lifetime);
      }
    }

    private void AttachPopupToActiproDockingWindow(
      IActionBarManager actionBarManager,
      DockingWindow dockingWindow,
      string actionGroupId,
      Lifetime lifetime)
    {
      // The handler marks the command handled and defers the popup. The popup takes the action
      // group actionGroupId and data rules from the element that raised the command, and opens at
      // the mouse position converted from dock-site to screen coordinates.
      var commandBinding = new CommandBinding(DockingCommands.OpenOptionsMenu,
        (o, e) => Logger.Catch(() =>
        {
          e.Handled = true;
          var element = o as FrameworkElement;
          myThreading.ExecuteOrQueue("ActiProDockingManager.AttachPopup", delegate
          {
            var container = myDockSite.Value;
            if (container == null)
              Assertion.Fail("No dock site available yet");
            actionBarManager.ShowPopupMenu(lifetime, myThreading, 
              (IActionGroupDef)actionBarManager.ActionManager.Defs.GetActionDefById(actionGroupId),
              () => actionBarManager.ActionManager.DataContexts.FindDataRules.FindDataRulesInControl((EitherControl)element),
              container.PointToScreen(Mouse.GetPosition(container)));
          });
        }));

      lifetime.AddBracket(
        () => dockingWindow.CommandBindings.Add(commandBinding),
        () => dockingWindow.CommandBindings.Remove(commandBinding));
    }

    /// <summary>
    /// A window whose CanClose is unset counts as closable; no item is pinned or needs a close
    /// query.
    /// </summary>
    private class DockedWindowsCloseAllItem : ICloseAllItem
    {
      private readonly DockingWindow myDockingWindow;

      public DockedWindowsCloseAllItem(DockingWindow dockingWindow)
      {
        myDockingWindow = dockingWindow;
      }

      public string Title { get { return myDockingWindow.Title; } }
      public bool CanClose { get { return myDockingWindow.CanClose ?? true; } }
      public bool QueryClose { get { return false; } }

      /// <summary>
      /// False when the parent is not a DockingWindowContainer.
      /// </summary>
      public bool IsCurrentItem
      {
        get
        {
          var container = myDockingWindow.Parent as DockingWindowContainer;
          return container != null && Equals(myDockingWindow.UniqueId, container.SelectedWindow.UniqueId);
        }
      }

      public bool IsPinned
      {
        get { return false; }
      }

      public DockingWindow DockingWindow
      {
        get { return myDockingWindow; }
      }
    }

    private class DockedWindowsCloseAllItems : ICloseAllItems
    {
      private readonly DockingWindowContainer myWindowContainer;

      public DockedWindowsCloseAllItems(DockingWindowContainer windowContainer)
      {
        myWindowContainer = windowContainer;
      }

      /// <summary>
      /// Cast fails on any item that did not come from Items. Closable windows are collected into
      /// an array before any is closed.
      /// </summary>
      public void QueryClose(IEnumerable<ICloseAllItem> items)
      {
        items.Cast<DockedWindowsCloseAllItem>()
          .Where(w => w.CanClose).ToArray()
          .ForEach(x => x.DockingWindow.Close());
      }

      public IReadOnlyList<ICloseAllItem> Items
      {
        get
        {
          // Builds a new snapshot on every read and skips container items that are not docking
          // windows.
          return myWindowContainer.Items.OfType<DockingWindow>().Select<DockingWindow, ICloseAllItem>(x => new DockedWindowsCloseAllItem(x)).ToImmutableArray();
        }
      }
    }

    /// <summary>
    /// Null means no close list is offered for this window.
    /// </summary>
    private static ICloseAllItems GetCloseList(DockingWindow window)
    {
      var container = window.Parent as DockingWindowContainer;
      if (container == null)
        return null;
      return new DockedWindowsCloseAllItems(container);
    }

    /// <summary>
    /// No separator is used: product name X and neutral id Y give XY.
    /// </summary>
    public static string MangleToolWindowDescriptorStringId(ToolWindowId id)
    {
      return id.ProductName + id.ProductNeutralId;
    }

    [CanBeNull]
    private static FramedWindowBase GetFramedWindow([CanBeNull] DockingWindow dockingWindow)
    {
      if (dockingWindow == null)
        return null;
      return (FramedWindowBase)dockingWindow.GetValue(FramedWindowProperty);
    }

    private static void SetFramedWindow(DockingWindow dockingWindow, FramedWindowBase framedWindow)
    {
      dockingWindow.SetValue(FramedWindowProperty, framedWindow);
    }
  }
}
