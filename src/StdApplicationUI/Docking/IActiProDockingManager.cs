/*
 * Extends the tab-well docking contract with the Actipro dock site and its currently active
 * docking window.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public interface IActiProDockingManager : ITabWellDockingManager
  {
    IProperty<DockSite> DockSite { get; }
    IProperty<DockingWindow> ActiveDockingWindow { get; }
  }
}
