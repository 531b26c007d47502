/*
 * Top-level tool window frame backed by an Actipro tool window. The constructor gets the window
 * from the docking manager and binds icon, title, visibility and activity to it for the window's
 * own lifetime. Show and Close delegate to the docking manager.
 */
using System.CodeDom.Compiler;
using JetBrains.Application.Icons;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DataFlow;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.UI.Icons;

namespace JetBrains.Standalone.TabWell.ToolWindowManagement
{
  public class ActiProToolWindowFrame : TopLevelToolWindowFrameBase
  {
    private readonly ITabWellDockingManager myDockingManager;
    private readonly FramedToolWindow myFramedToolWindow;

    public ActiProToolWindowFrame(Lifetime parentLifetime, IThreading locks,
      ITabWellDockingManager dockingManager, 
      ToolWindowDescriptor toolWindowDescriptor,
      IThemedIconManager themedIconManager,
      IUIApplication uiapp)
      : base(parentLifetime, locks)
    {
      myDockingManager = dockingManager;
      myFramedToolWindow = dockingManager.CreateToolWindow(parentLifetime, toolWindowDescriptor);

      // The bindings below use the framed window's lifetime rather than parentLifetime.
      Lifetime lifetime = myFramedToolWindow.Lifetime;

      IconId icon = toolWindowDescriptor.Icon;
      if (icon != null)
        themedIconManager.Icons[icon].LiveImageSource.FlowInto(lifetime, myFramedToolWindow.ImageSource);

      myFramedToolWindow.Content = new ToolWindowFrameContentPlaceholderAutomation(lifetime, this, uiapp);
      // A null title becomes an empty string.
      myTitle.Change.Advise_HasNew(lifetime, args => myFramedToolWindow.Title = args.New??string.Empty);
      myFramedToolWindow.Frame.IsVisibleOnScreen.FlowInto(lifetime, Visible);
      // Active is true only while the frame is visible and the docking manager's active window is
      // this framed window.
      dockingManager.ActiveWindow.Compose(lifetime, Visible).FlowInto(lifetime, Active,
        pair => pair.Second && Equals(myFramedToolWindow, pair.First));
    }

    public override void Show(bool activate = true)
    {
      myDockingManager.ShowWindow(myFramedToolWindow, activate);
    }

    public override void Close()
    {
      myDockingManager.CloseWindow(myFramedToolWindow);
    }

    /// <summary>
    /// Writes the base frame state followed by the framed window's state.
    /// </summary>
    public override void DumpState(IndentedTextWriter tw)
    {
      base.DumpState(tw);
      myFramedToolWindow.DumpState(tw);
    }
  }
}
