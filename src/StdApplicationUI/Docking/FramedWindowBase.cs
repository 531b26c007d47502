/*
 * Wraps a docking window together with its window frame and a lifetime nested in the parent
 * lifetime. The constructor puts a content presenter inside a host as the window's content, feeds
 * the image property into the window, and destroys the window when the lifetime ends. Title,
 * tooltip, close permission, activation and closing pass straight through to the docking window.
 */
using System;
using System.CodeDom.Compiler;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.Standalone.TabWell.ToolWindowManagement;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public abstract class FramedWindowBase : UserDataHolder
  {
    /// <summary>
    /// Protected so that subclasses can end this wrapper early; terminating it destroys the docking
    /// window through the action added in the constructor.
    /// </summary>
    protected readonly LifetimeDefinition LifetimeDefinition;
    private readonly Lifetime myLifetime;
    private readonly WindowFrame myFrame;
    private readonly DockingWindow myDockingWindow;
    /// <summary>
    /// Starts empty and is fed into the window's image source for as long as the wrapper's lifetime
    /// lasts.
    /// </summary>
    private readonly IProperty<System.Windows.Media.ImageSource> myImageSource =
      new Property<System.Windows.Media.ImageSource>("FramedWindowBase.ImageSource");
    private readonly System.Windows.Controls.ContentPresenter myContentPresenter;

    protected FramedWindowBase(
      [NotNull] Lifetime parentLifetime, 
      [NotNull] DockingWindow dockingWindow, 
      [NotNull] WindowFrame frame)
    {
      if (parentLifetime == null) throw new ArgumentNullException("parentLifetime");
      if (dockingWindow == null) throw new ArgumentNullException("dockingWindow");
      if (frame == null) throw new ArgumentNullException("frame");

      LifetimeDefinition = Lifetimes.Define(parentLifetime, "FramedWindowBase");
      myLifetime = LifetimeDefinition.Lifetime;

      myFrame = frame;
      myDockingWindow = dockingWindow;
      myContentPresenter = new System.Windows.Controls.ContentPresenter();
      // The host is set only once; callers change just the presenter's content through Content, so
      // the host stays in place.
      dockingWindow.Content = new ToolWindowFrameControlHost(dockingWindow)
      {
        Child = myContentPresenter
      };

      myImageSource.FlowInto(myLifetime, dockingWindow, DockingWindow.ImageSourceProperty);

      // Destroys the window when this lifetime ends, whether the parent ends or LifetimeDefinition
      // is terminated.
      myLifetime.AddAction(dockingWindow.Destroy);
    }

    public Lifetime Lifetime
    {
      get { return myLifetime; }
    }

    [NotNull]
    public WindowFrame Frame
    {
      get { return myFrame; }
    }

    [NotNull]
    public DockingWindow Window
    {
      get { return myDockingWindow; }
    }

    public object Content
    {
      get { return myContentPresenter.Content; }
      set { myContentPresenter.Content = value; }
    }
    
    [NotNull]
    public IProperty<System.Windows.Media.ImageSource> ImageSource
    {
      get { return myImageSource; }
    }

    public string Title
    {
      get { return myDockingWindow.Title; }
      set { myDockingWindow.Title = value; }
    }

    public object ToolTip
    {
      get { return myDockingWindow.ToolTip; }
      set { myDockingWindow.ToolTip = value; }
    }

    public bool? CanClose
    {
      get { return myDockingWindow.CanClose; }
      set { myDockingWindow.CanClose = value; }
    }

    public void Activate(bool focus)
    {
      myDockingWindow.Activate(focus);
    }

    public void Close()
    {
      myDockingWindow.Close();
    }

    /// <summary>
    /// Writes a diagnostic dump with the detail lines indented one level; the direction line
    /// appears only for tool windows, and the indent is restored afterwards.
    /// </summary>
    internal void DumpState(IndentedTextWriter tw)
    {
      tw.WriteLine("ActiproToolWindow: {0}", myDockingWindow.Name);
      tw.Indent++;
      tw.WriteLine("IsFocused: {0}", myDockingWindow.IsFocused);
      tw.WriteLine("IsVisible: {0}", myDockingWindow.IsVisible);
      tw.WriteLine("State: {0}", myDockingWindow.State);
      tw.WriteLine("Size: {0}", DockSite.GetControlSize(myDockingWindow));
      var window = myDockingWindow as ToolWindow;
      if (window != null)
      {
        tw.WriteLine("Direction: {0}", window.GetDirectionRelativeToWorkspace());
      }
      tw.Indent--;
    }
  }
}
