/*
 * Declares the TabbedWindowActions action group, embedded into its parent. The constructor's
 * parameter list names the group's items in order: close-all group, copy path, open folder, float,
 * dock, dock as document, auto-hide and new tab group actions, split into sections by separators.
 */
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.UI.resources;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions;
namespace JetBrains.Standalone.TabWell.resources
{
    [ActionGroup("TabbedWindowActions", ActionGroupInsertStyles.Embedded, Id = 5264)]
    public class TabbedWindowActionsActionGroup: IAction
    {
        public TabbedWindowActionsActionGroup(CloseAllGroupActionGroup closeAllGroupActionGroup,
            Separator sep,
            CopyFullPathActionHandler copyFullPathActionHandler,
            OpenContainingFolderActionHandler openContainingFolderActionHandler,
            Separator sep1,
            FloatActionHandler floatActionHandler,
            DockActionHandler dockActionHandler,
            DockAsDocumentActionHandler dockAsDocumentActionHandler,
            AutoHideActionHandler autoHideActionHandler,
            Separator sep2,
            NewHorizontalTabGroupActionHandler newHorizontalTabGroupActionHandler,
            NewVerticalTabGroupActionHandler newVerticalTabGroupActionHandler)
        {
        }
    }
}
