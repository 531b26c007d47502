/*
 * Action that sends the dock command to a tool window; it is hidden for document windows and for
 * windows that are already docked.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionDockId, "Dock", Id = 9681)]
  public class DockActionHandler : DockedWindowBaseActionHandler
  {
    public DockActionHandler()
      : base(DockingCommands.MakeDocked, false, DockingWindowState.Docked)
    {
    }
  }
}
