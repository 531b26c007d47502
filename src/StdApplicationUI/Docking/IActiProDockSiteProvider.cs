/*
 * Contract for obtaining the dock site, which is created for the given lifetime on first request.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public interface IActiProDockSiteProvider
  {
    IProperty<DockSite> CreateDockSite([NotNull] Lifetime lifetime);
  }
}
