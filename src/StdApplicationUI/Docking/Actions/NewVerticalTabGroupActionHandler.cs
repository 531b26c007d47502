/*
 * Action that moves the docking window in context, documents included, into a new vertical
 * container; with no target state, the window's state never hides it.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionNewVerticalTabGroupId, "New Vertical Tab Group", Id = 1086)]
  public class NewVerticalTabGroupActionHandler : DockedWindowBaseActionHandler
  {
    public NewVerticalTabGroupActionHandler()
      : base(DockingCommands.MoveToNewVerticalContainer, true, null)
    {
    }
  }
}
