/*
 * Action that opens a file browser with the document window's file selected. Update and Execute
 * share TryGetFileName, so the action shows only for an existing absolute file, and Execute does
 * nothing otherwise.
 */
using System.Diagnostics;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  [Action("Open Containing Folder", Id = 7543)]
  public class OpenContainingFolderActionHandler : IExecutableAction, INeedMainThreadToUpdateAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      bool enabled = TryGetFileName(context) != null;
      presentation.Visible = enabled;
      return enabled;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      FileSystemPath path = TryGetFileName(context);
      if (path == null)
        return;
      // Runs explorer with /select and the full path in quotes, so a path that contains spaces
      // stays one argument.
      Process.Start("explorer", "/select, \"" + path.FullPath + "\"");
    }

    /// <summary>
    /// Returns null unless the context holds a document window whose file name is non-empty,
    /// parses, is absolute and names an existing file.
    /// </summary>
    [CanBeNull]
    private static FileSystemPath TryGetFileName(IDataContext context)
    {
      DocumentWindow window = context.GetData(DockingConstants.DockingWindow) as DocumentWindow;
      if (window == null || StringUtil.IsEmpty(window.FileName))
        return null;

      var path = FileSystemPath.TryParse(window.FileName);
      if (path.IsEmpty || !path.IsAbsolute || !path.ExistsFile)
        return null;
      return path;
    }
  }
}
