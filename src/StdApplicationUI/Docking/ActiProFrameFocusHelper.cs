/*
 * Restores the docking window that was active before a nested action runs: KeepCurrentFrame reads
 * the manager's active window first, runs the action, then reactivates that window in a finally
 * block, even when the action throws.
 */
using System;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application;
using JetBrains.Application.UI.WindowManagement;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  [ShellComponent]
  public class ActiProFrameFocusHelper : FrameFocusHelper
  {
    private readonly IActiProDockingManager myDockingManager;

    public ActiProFrameFocusHelper(IActiProDockingManager dockingManager)
    {
      myDockingManager = dockingManager;
    }

    public override void KeepCurrentFrame(Action nested)
    {
      DockingWindow oldDockingWindow = myDockingManager.ActiveDockingWindow.Value;
      try
      {
        nested();
      }
      finally
      {
        // A null saved window means none was active, so nothing is reactivated.
        if (oldDockingWindow != null)
          oldDockingWindow.Activate();
      }
    }
  }
}
