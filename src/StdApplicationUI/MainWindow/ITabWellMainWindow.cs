/*
 * Main window with a content presenter property and a CanActivate flag that the docking manager
 * checks before activating or focusing windows.
 */
using System.Windows.Controls;
using JetBrains.Application.StdApplicationUI;
using JetBrains.DataFlow;
using JetBrains.UI.StdApplicationUI;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow
{
  public interface ITabWellMainWindow : IWpfMainWindow, IMainWindow
  {
    IProperty<ContentPresenter> ContentPresenter { get; }
    IProperty<bool> CanActivate { get; }
  }
}
