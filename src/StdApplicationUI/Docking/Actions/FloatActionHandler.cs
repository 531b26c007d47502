/*
 * Action that sends the float command to the docking window in context, documents included, unless
 * that window already floats.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionFloatId, "Float", Id = 5787)]
  public class FloatActionHandler : DockedWindowBaseActionHandler
  {
    public FloatActionHandler()
      : base(DockingCommands.MakeFloating, true, DockingWindowState.Floating)
    {
    }
  }
}
