/*
 * Contract for creating document and tool windows bound to a lifetime, showing or closing them,
 * and observing the active framed window. The Actipro implementation needs its dock site before it
 * can create document windows.
 */
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public interface ITabWellDockingManager
  {
    IProperty<FramedWindowBase> ActiveWindow { get; }
    FramedDocumentWindow CreateDocumentWindow([NotNull] Lifetime lifetime, string title, string fileName);
    FramedToolWindow CreateToolWindow([NotNull] Lifetime lifetime, [NotNull] ToolWindowDescriptor descriptor);
    void ShowWindow(FramedWindowBase framedWindow, bool focus);
    void CloseWindow(FramedWindowBase framedWindow);
  }
}
