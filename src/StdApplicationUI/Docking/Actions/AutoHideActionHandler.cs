/*
 * Action that sends the auto-hide toggle command to the docking window in context; it excludes
 * document windows, and no window state hides it.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionAutoHideId, "Toggle Auto Hide", Id = 5383)]
  public class AutoHideActionHandler : DockedWindowBaseActionHandler
  {
    public AutoHideActionHandler()
      : base(DockingCommands.ToggleWindowAutoHideState, false, null)
    {
    }
  }
}
