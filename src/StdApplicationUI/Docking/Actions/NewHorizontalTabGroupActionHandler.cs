/*
 * Action that moves the docking window in context, documents included, into a new horizontal
 * container; with no target state, the window's state never hides it.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionNewHorizontalTabGroupId, "New Horizontal Tab Group", Id = 1490)]
  public class NewHorizontalTabGroupActionHandler : DockedWindowBaseActionHandler
  {
    public NewHorizontalTabGroupActionHandler()
      : base(DockingCommands.MoveToNewHorizontalContainer, true, null)
    {
    }
  }
}
