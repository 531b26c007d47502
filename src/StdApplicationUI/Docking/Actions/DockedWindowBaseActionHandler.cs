/*
 * Shared base for the docking actions, each of which routes a fixed command to the docking window
 * taken from the data context.
 */
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.DataContext;
using JetBrains.Standalone.Shell.ActionManagement;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking.Actions
{
  public class DockedWindowBaseActionHandler : RoutedCommandActionHandler
  {
    private readonly bool myShowIfDocumentWindow;
    private readonly DockingWindowState? myState;

    protected DockedWindowBaseActionHandler(RoutedCommand routedUiCommand, bool showIfDocumentWindow, DockingWindowState? state)
      : base(routedUiCommand, true)
    {
      myShowIfDocumentWindow = showIfDocumentWindow;
      myState = state;
    }

    /// <summary>
    /// Yields null when the context has no window, when the window is a document and documents are
    /// excluded, or when the window already has the target state; otherwise it yields the window
    /// itself. A null target state never equals a real state, so the last test then never applies.
    /// </summary>
    protected override UIElement GetRoutedElement(IDataContext context)
    {
      DockingWindow dockingWindow = context.GetData(DockingConstants.DockingWindow);
      if (dockingWindow == null)
        return null;
      if (!myShowIfDocumentWindow && dockingWindow is DocumentWindow)
        return null;
      if (dockingWindow.State == myState)
        return null;
      return dockingWindow;
    }
  }
}
