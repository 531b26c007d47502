/*
 * Shell component that creates an ActiProToolWindowFrame per descriptor. It hands each frame the
 * concrete docking manager, the icon manager, the UI application and the shell locks given to the
 * base.
 */
using JetBrains.Application.Icons;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DataFlow;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.Application.UI.Components;
using JetBrains.Application;

namespace JetBrains.Standalone.TabWell.ToolWindowManagement
{
  [ShellComponent]
  public class ActiProTopLevelToolWindowFrameFactory : TopLevelToolWindowFrameFactory
  {
    private readonly IThemedIconManager myThemedIconManager;
    private readonly ActiProDockingManager myDockingManager;    
    private readonly IUIApplication myUiapp;

    public ActiProTopLevelToolWindowFrameFactory(
      Lifetime lifetime, ActiProDockingManager dockingManager,
      IThemedIconManager themedIconManager,
      IUIApplication uiapp)
      : base(lifetime, uiapp.ShellLocks)
    {
      myThemedIconManager = themedIconManager;
      myDockingManager = dockingManager;      
      myUiapp = uiapp;
    }

    /// <summary>
    /// Each call builds a new frame, and the frame asks the docking manager for its tool window.
    /// </summary>
    public override TopLevelToolWindowFrameBase CreateTopLevelFrame(Lifetime lifetime, ToolWindowDescriptor toolWindowDescriptor)
    {
      return new ActiProToolWindowFrame(lifetime, myLocks, myDockingManager, toolWindowDescriptor, myThemedIconManager, myUiapp);
    }

    /// <summary>
    /// Returns false for every descriptor.
    /// </summary>
    public override bool IsFrameRequired(ToolWindowDescriptor toolWindowDescriptor)
    {
      return false;
    }
  }
}
