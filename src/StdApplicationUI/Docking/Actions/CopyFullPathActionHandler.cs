/*
 * Action that copies a document window's file name to the clipboard. Update shows it only when
 * that name parses as an absolute path to an existing file, while Execute checks only that there
 * is a window with a non-empty name before it copies the raw name.
 */
using System.Windows.Forms;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action("Copy Full Path", Id = 2842)]
  public class CopyFullPathActionHandler : IExecutableAction, INeedMainThreadToUpdateAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      DocumentWindow window = context.GetData(DockingConstants.DockingWindow) as DocumentWindow;
      // The empty-name test comes first, and because of the short-circuit, TryParse never receives
      // an empty name.
      bool enabled = window != null && !StringUtil.IsEmpty(window.FileName);

      if (enabled)
      {
        var path = FileSystemPath.TryParse(window.FileName);
        enabled = !path.IsEmpty && path.IsAbsolute && path.ExistsFile;
      }
      
      presentation.Visible = enabled;
      return enabled;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      DocumentWindow window = context.GetData(DockingConstants.DockingWindow) as DocumentWindow;
      if (window == null || StringUtil.IsEmpty(window.FileName))
        return;
      Clipboard.SetText(window.FileName);
    }
  }
}
