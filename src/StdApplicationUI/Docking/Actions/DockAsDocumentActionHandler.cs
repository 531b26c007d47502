/*
 * Action that turns the docking window in context into a document; it applies to any kind of
 * window except one already in document state.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action(DockingConstants.ActionDockAsDocumentId, "Dock as Document", Id = 4980)]
  public class DockAsDocumentActionHandler : DockedWindowBaseActionHandler
  {
    public DockAsDocumentActionHandler()
      : base(DockingCommands.MakeDocument, true, DockingWindowState.Document)
    {
    }
  }
}
