// Stand-in for the docking controls: a dock site with tool and document windows in tabbed containers (at its sides, in floating windows and as auto-hide tabs), activation and events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking.Switching;

namespace ActiproSoftware.Windows.Controls.Docking
{
  public enum DockingWindowState { Docked, Floating, Document, AutoHide }
  public enum Direction { Content, Up, Down, Left, Right }

  public class DockingWindowEventArgs : EventArgs
  {
    internal DockingWindowEventArgs(DockingWindow window) { Window = window; }
    public DockingWindow Window { get; }
  }

  public class DockingWindowContextMenuEventArgs : DockingWindowEventArgs
  {
    internal DockingWindowContextMenuEventArgs(DockingWindow window) : base(window) { }
    public bool Cancel { get; set; }
  }

  public class Workspace : ContentControl { }

  public class TabbedMdiHost : ContentControl
  {
    /// <summary>
    /// CanDocumentsCloseOnMiddleClick is stored but never read in this stub, so a middle click
    /// closes no document. In Actipro, setting it lets a middle click on a document tab close that
    /// document.
    /// </summary>
    public bool CanDocumentsCloseOnMiddleClick { get; set; }
  }

  public class TabbedMdiContainer : DockingWindowContainer { }

  // Windows are the container's items (so their logical parent); each gets a tab showing its title while open.
  public class DockingWindowContainer : TabControl
  {
    private static Style ourTabStyle;

    public DockingWindowContainer()
    {
      if (ourTabStyle == null)
      {
        ourTabStyle = new Style(typeof(TabItem));
        ourTabStyle.Setters.Add(new Setter(HeaderedContentControl.HeaderProperty, new Binding("Content.Title") {RelativeSource = RelativeSource.Self}));
        ourTabStyle.Setters.Add(new Setter(VisibilityProperty, new Binding("Content.IsOpen") {RelativeSource = RelativeSource.Self, Converter = new BooleanToVisibilityConverter()}));
      }
      ItemContainerStyle = ourTabStyle;
    }

    public DockingWindow SelectedWindow => Windows.FirstOrDefault(w => w.IsSelected);

    public void FocusSelectedWindow() => SelectedWindow?.FocusContent();

    internal IEnumerable<DockingWindow> Windows => Items.OfType<DockingWindow>();

    internal void Select(DockingWindow window) => SelectedItem = window;

    internal void Remove(DockingWindow window)
    {
      if (window.IsSelected) Select(Windows.FirstOrDefault(w => w != window && w.IsOpen));
      Items.Remove(window);
      window.IsSelected = false;
      Update();
    }

    // A floating window's container (the content of a window of its own) shows that window while it holds an open docking window
    // and its dock site is loaded, and closes it once it holds none.
    internal void Update()
    {
      var open = Windows.Any(w => w.IsOpen);
      Visibility = open ? Visibility.Visible : Visibility.Collapsed;
      if (!(Parent is Window raft)) return;
      var site = Windows.FirstOrDefault()?.DockSite;
      if (site == null) raft.Close();
      else if (site.IsLoaded)
      {
        raft.Owner = Window.GetWindow(site);
        if (open) raft.Show();
        else raft.Hide();
      }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      foreach (var w in Windows) w.IsSelected = ReferenceEquals(w, SelectedItem);
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseLeftButtonDown(e);
      TabWindow(e)?.Activate();
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseRightButtonUp(e);
      var w = TabWindow(e);
      if (w?.DockSite == null) return;
      w.Activate();
      if (w.DockSite.RaiseContextMenu(w)) e.Handled = true;
    }

    private DockingWindow TabWindow(RoutedEventArgs e)
    {
      for (var d = e.OriginalSource as DependencyObject; d is Visual && d != this; d = VisualTreeHelper.GetParent(d))
        if (d is TabItem tab) return tab.Content as DockingWindow;
      return null;
    }
  }

  public abstract class DockingWindow : ContentControl
  {
    private static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockingWindow));
    /// <summary>
    /// ImageSource is registered, but no tab template in this stub shows it. Actipro's tabs show
    /// the window's image.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(DockingWindow));
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(DockingWindow),
      new PropertyMetadata(false, (d, e) => ((DockingWindow)d).OnIsOpenChanged()));
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DockingWindow));
    private DockingWindowState myState;
    internal Direction Dir = Direction.Right;

    protected DockingWindow(DockingWindowState state)
    {
      myState = state;
      Visibility = Visibility.Collapsed;
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public bool? CanClose { get; set; }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); internal set => SetValue(IsOpenProperty, value); }
    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); internal set => SetValue(IsSelectedProperty, value); }
    public Guid UniqueId { get; } = Guid.NewGuid();
    public DockSite DockSite => (DockSite)GetValue(DockSite.DockSiteProperty);

    public DockingWindowState State
    {
      get => myState;
      set => Move(value, Dir);
    }

    // Moves the window to the container of its state and direction when either changes.
    internal void Move(DockingWindowState state, Direction dir)
    {
      var replace = state != myState || dir != Dir;
      myState = state;
      Dir = dir;
      if (replace) DockSite?.Place(this);
    }

    public void Activate() => Activate(true);
    public void Activate(bool focus) => DockSite?.Activate(this, focus);
    public void Close() => DockSite?.Close(this);

    public void Destroy()
    {
      var site = DockSite;
      if (site == null) return;
      Close();
      if (this is ToolWindow t) site.ToolWindows.Remove(t);
      else site.DocumentWindows.Remove((DocumentWindow)this);
    }

    // Focus goes to the content (which may pass it on to its own last focused element), else, when it doesn't end up inside the
    // content, to the window.
    internal void FocusContent()
    {
      var content = Content as UIElement;
      content?.Focus();
      if (content?.IsKeyboardFocusWithin != true) Focus();
    }

    // Focus entering an open window makes it the site's active window.
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnIsKeyboardFocusWithinChanged(e);
      if ((bool)e.NewValue && IsOpen) DockSite?.Activate(this, false);
    }

    private void OnIsOpenChanged()
    {
      UpdateVisibility();
      (Parent as DockingWindowContainer)?.Update();
    }

    // An open window shows, but an auto-hide one only while it is its dock site's active window: else just its tab shows.
    internal void UpdateVisibility() =>
      Visibility = IsOpen && (myState != DockingWindowState.AutoHide || DockSite?.Active == this) ? Visibility.Visible : Visibility.Collapsed;
  }

  public class ToolWindow : DockingWindow
  {
    public ToolWindow() : base(DockingWindowState.Docked) { }

    public void Float() => State = DockingWindowState.Floating;

    // Docking into the workspace's content makes a document; anything else docks at that side of the site.
    public void Dock(FrameworkElement target, Direction direction)
    {
      // The target only counts when it is a Workspace. Any other target is ignored and the window
      // docks at that side of the whole site, whereas Actipro docks it beside the given target.
      if (target is Workspace && direction == Direction.Content) Move(DockingWindowState.Document, Dir);
      else Move(DockingWindowState.Docked, direction);
    }

    public Direction GetDirectionRelativeToWorkspace() => State == DockingWindowState.Document ? Direction.Content : Dir;
  }

  public class DocumentWindow : DockingWindow
  {
    public DocumentWindow(DockSite dockSite) : base(DockingWindowState.Document)
    {
      dockSite.DocumentWindows.Add(this);
    }

    public string FileName { get; set; }
  }

  // Lays its tool window containers around its Content (the workspace) in a DockPanel.
  public class DockSite : ContentControl
  {
    public static readonly DependencyProperty DockSiteProperty = DependencyProperty.RegisterAttached("DockSite", typeof(DockSite), typeof(DockSite));
    private static readonly DependencyProperty ControlSizeProperty = DependencyProperty.RegisterAttached("ControlSize", typeof(Size), typeof(DockSite),
      new PropertyMetadata(Size.Empty, (d, e) => Fit(d as DockingWindow)));
    private static readonly ControlTemplate ourTemplate;
    internal static readonly Style DefaultStyle;
    /// <summary>
    /// Side containers get fixed default sizes and the DockPanel has no splitters. So, unlike
    /// Actipro, the user can neither resize them nor drag tabs to dock windows elsewhere.
    /// </summary>
    private readonly DockPanel myRoot = new DockPanel();
    private readonly Dictionary<Direction, DockingWindowContainer> myTools = new Dictionary<Direction, DockingWindowContainer>();
    private readonly Dictionary<Direction, DockingWindowContainer> myAutoHides = new Dictionary<Direction, DockingWindowContainer>();
    private TabbedMdiContainer myDocs;
    private DockingWindow myActive;

    static DockSite()
    {
      var border = new FrameworkElementFactory(typeof(Border));
      border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
      var presenter = new FrameworkElementFactory(typeof(ContentPresenter), "PART_Root");
      presenter.SetValue(ContentPresenter.ContentSourceProperty, "");
      border.AppendChild(presenter);
      ourTemplate = new ControlTemplate(typeof(DockSite)) {VisualTree = border};
      DefaultStyle = new Style(typeof(DockSite));
      DefaultStyle.Setters.Add(new Setter(TemplateProperty, ourTemplate));
      DefaultStyleKeyProperty.OverrideMetadata(typeof(DockSite), new FrameworkPropertyMetadata(typeof(DockSite)));
      TemplateProperty.OverrideMetadata(typeof(DockSite), new FrameworkPropertyMetadata(ourTemplate));
      Bind(DockingCommands.MakeFloating, w => w.State = DockingWindowState.Floating);
      Bind(DockingCommands.MakeDocked, w => w.State = DockingWindowState.Docked);
      Bind(DockingCommands.MakeDocument, w => w.State = DockingWindowState.Document);
      Bind(DockingCommands.ToggleWindowAutoHideState,
        w => w.State = w.State == DockingWindowState.AutoHide ? DockingWindowState.Docked : DockingWindowState.AutoHide);
      Bind(DockingCommands.MoveToNewHorizontalContainer, w => w.DockSite.Split(w, true));
      Bind(DockingCommands.MoveToNewVerticalContainer, w => w.DockSite.Split(w, false));
    }

    public DockSite()
    {
      ToolWindows.CollectionChanged += OnWindowsChanged;
      DocumentWindows.CollectionChanged += OnWindowsChanged;
      var center = new ContentPresenter();
      center.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") {Source = this});
      myRoot.Children.Add(center);
      AddLogicalChild(myRoot);
      // Floating windows placed before the site was loaded show now.
      Loaded += (s, e) =>
      {
        foreach (var c in ToolWindows.Concat<DockingWindow>(DocumentWindows).Select(w => w.Parent).OfType<DockingWindowContainer>().Distinct().ToList())
          c.Update();
      };
    }

    public ObservableCollection<ToolWindow> ToolWindows { get; } = new ObservableCollection<ToolWindow>();
    public ObservableCollection<DocumentWindow> DocumentWindows { get; } = new ObservableCollection<DocumentWindow>();
    public Switcher Switcher { get; } = new Switcher();
    /// <summary>
    /// These three flags are stored but never read in this stub. In Actipro they choose how
    /// auto-hide popups are hosted, whether documents may float in rafts, and whether containers
    /// resize live while a splitter is dragged.
    /// </summary>
    public bool UseHostedAutoHidePopups { get; set; }
    public bool CanDocumentWindowsRaft { get; set; }
    public bool IsLiveSplittingEnabled { get; set; }
    public Workspace Workspace => Find<Workspace>(Content);
    internal DockingWindow Active => myActive;

    public event EventHandler<DockingWindowEventArgs> WindowActivated, WindowDeactivated, WindowOpened, WindowClosed, WindowRegistered;
    public event EventHandler<DockingWindowContextMenuEventArgs> WindowContextMenu;

    public static DockSite GetDockSite(DependencyObject obj) => (DockSite)obj.GetValue(DockSiteProperty);
    public static void SetControlSize(DependencyObject obj, Size size) => obj.SetValue(ControlSizeProperty, size);
    public static Size GetControlSize(DependencyObject obj) => (Size)obj.GetValue(ControlSizeProperty);

    protected override IEnumerator LogicalChildren => new[] {myRoot, Content}.Where(x => x != null).GetEnumerator();

    // Key downs anywhere in the site go to its switcher, which closes once Ctrl and Alt are up.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);
      if (!e.Handled) Switcher.ProcessKeyDown(this, e);
    }

    protected override void OnPreviewKeyUp(KeyEventArgs e)
    {
      base.OnPreviewKeyUp(e);
      if (Switcher.IsOpen && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == 0) Switcher.Close();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      if (GetTemplateChild("PART_Root") is ContentPresenter presenter) presenter.Content = myRoot;
    }

    private void OnWindowsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      foreach (DockingWindow w in e.OldItems ?? new object[0])
      {
        Deactivate(w);
        (w.Parent as DockingWindowContainer)?.Remove(w);
        w.ClearValue(DockSiteProperty);
      }
      foreach (DockingWindow w in e.NewItems ?? new object[0])
      {
        w.SetValue(DockSiteProperty, this);
        Place(w);
        Raise(WindowRegistered, w);
      }
    }

    internal void Place(DockingWindow w)
    {
      var old = w.Parent as DockingWindowContainer;
      var docs = myDocs ?? (myDocs = Find<TabbedMdiContainer>(Content));
      var target = w.State == DockingWindowState.Floating ? (old?.Parent is Window ? old : Raft())
        : w.State == DockingWindowState.Document && docs != null ? docs : Tools(w.Dir, w.State == DockingWindowState.AutoHide);
      if (target == old) return;
      old?.Remove(w);
      target.Items.Add(w);
      if (w.IsOpen) target.Select(w);
      w.UpdateVisibility();
      target.Update();
      w.ClearValue(WidthProperty);
      w.ClearValue(HeightProperty);
      Fit(w);
    }

    // A floating window gets a container of its own in a window of its own; closing that window closes the docking windows in it.
    private static DockingWindowContainer Raft()
    {
      var c = new DockingWindowContainer();
      var raft = new Window {Content = c, Width = 300, Height = 300, ShowInTaskbar = false, WindowStyle = WindowStyle.ToolWindow};
      raft.SetBinding(Window.TitleProperty, new Binding("SelectedItem.Title") {Source = c});
      raft.Closing += (s, e) =>
      {
        e.Cancel = c.Windows.Any();
        foreach (var w in c.Windows.ToList()) w.Close();
      };
      return c;
    }

    // Auto-hide windows have containers of their own at their side, with the tabs along the edge.
    private DockingWindowContainer Tools(Direction dir, bool autoHide)
    {
      if (dir == Direction.Content) dir = Direction.Right;
      // Actipro slides an auto-hide window out over the layout in a flyout. This stub instead
      // shows it inside its own side container while it is the active window.
      var map = autoHide ? myAutoHides : myTools;
      if (!map.TryGetValue(dir, out var c))
      {
        var side = dir == Direction.Left ? Dock.Left : dir == Direction.Up ? Dock.Top : dir == Direction.Down ? Dock.Bottom : Dock.Right;
        c = map[dir] = new DockingWindowContainer();
        if (autoHide) c.TabStripPlacement = side;
        else if (side == Dock.Left || side == Dock.Right) c.Width = 250;
        else c.Height = 200;
        DockPanel.SetDock(c, side);
        myRoot.Children.Insert(0, c);
      }
      return c;
    }

    // A docked window's control size sets the breadth of its side container, a floating window's the size of its window, and an
    // auto-hide window's its own breadth (250 by 200 by default), so that its container shrinks to its tabs while it hides.
    private static void Fit(DockingWindow w)
    {
      if (!(w?.Parent is DockingWindowContainer c) || c is TabbedMdiContainer) return;
      var size = GetControlSize(w);
      var autoHide = w.State == DockingWindowState.AutoHide;
      if (size.IsEmpty && autoHide) size = new Size(250, 200);
      if (size.IsEmpty) return;
      var vertical = w.Dir == Direction.Up || w.Dir == Direction.Down;
      FrameworkElement e = c.Parent as Window ?? (autoHide ? w : (FrameworkElement)c);
      if (e is Window || vertical) e.Height = size.Height;
      if (e is Window || !vertical) e.Width = size.Width;
    }

    // Puts the window's container and a new one side by side (one above the other when horizontal) and moves the window into the new one.
    private void Split(DockingWindow w, bool horizontal)
    {
      var old = (DockingWindowContainer)w.Parent;
      // The two halves are equal and fixed, with no splitter between them, unlike Actipro's
      // resizable split containers.
      var grid = new UniformGrid {Rows = horizontal ? 2 : 1, Columns = horizontal ? 1 : 2};
      switch (LogicalTreeHelper.GetParent(old))
      {
        case ContentControl host:
          host.Content = grid;
          break;
        case Panel panel:
          var i = panel.Children.IndexOf(old);
          panel.Children.RemoveAt(i);
          DockPanel.SetDock(grid, DockPanel.GetDock(old));
          panel.Children.Insert(i, grid);
          break;
        default:
          return;
      }
      var created = (DockingWindowContainer)Activator.CreateInstance(old.GetType());
      grid.Children.Add(old);
      grid.Children.Add(created);
      old.Remove(w);
      created.Items.Add(w);
      Activate(w, true);
    }

    internal void Activate(DockingWindow w, bool focus)
    {
      if (!w.IsOpen)
      {
        w.IsOpen = true;
        Raise(WindowOpened, w);
      }
      (w.Parent as DockingWindowContainer)?.Select(w);
      if (myActive != w)
      {
        var old = myActive;
        myActive = w;
        old?.UpdateVisibility();
        w.UpdateVisibility();
        if (old != null) Raise(WindowDeactivated, old);
        Raise(WindowActivated, w);
      }
      if (focus) w.FocusContent();
    }

    internal void Close(DockingWindow w)
    {
      if (!w.IsOpen) return;
      w.IsOpen = false;
      if (w.IsSelected && w.Parent is DockingWindowContainer c) c.Select(c.Windows.FirstOrDefault(x => x.IsOpen));
      Deactivate(w);
      Raise(WindowClosed, w);
    }

    private void Deactivate(DockingWindow w)
    {
      if (myActive != w) return;
      myActive = null;
      w.UpdateVisibility();
      Raise(WindowDeactivated, w);
    }

    internal bool RaiseContextMenu(DockingWindow w)
    {
      var args = new DockingWindowContextMenuEventArgs(w);
      WindowContextMenu?.Invoke(this, args);
      return args.Cancel;
    }

    private void Raise(EventHandler<DockingWindowEventArgs> handler, DockingWindow w) => handler?.Invoke(this, new DockingWindowEventArgs(w));

    private static T Find<T>(object o) where T : class
    {
      while (!(o is T) && o is ContentControl c) o = c.Content;
      return o as T;
    }

    // The command target is the docking window; the site acts only on its own windows.
    private static void Bind(RoutedCommand command, Action<DockingWindow> action)
    {
      Func<object, RoutedEventArgs, DockingWindow> target = (site, e) => e.OriginalSource is DockingWindow w && w.DockSite == site ? w : null;
      CommandManager.RegisterClassCommandBinding(typeof(DockSite), new CommandBinding(command,
        (s, e) => { if (target(s, e) is DockingWindow w) { action(w); e.Handled = true; } },
        (s, e) => e.CanExecute = target(s, e) != null));
    }
  }

  public static class DockingCommands
  {
    /// <summary>
    /// OpenOptionsMenu gets no class binding in the static constructor, so it never executes here.
    /// In Actipro it opens the docking window's options menu.
    /// </summary>
    public static readonly RoutedCommand OpenOptionsMenu = new RoutedCommand(), MakeFloating = new RoutedCommand(), MakeDocked = new RoutedCommand(),
      MakeDocument = new RoutedCommand(), ToggleWindowAutoHideState = new RoutedCommand(), MoveToNewHorizontalContainer = new RoutedCommand(),
      MoveToNewVerticalContainer = new RoutedCommand();
  }
}
