/*
 * Loads and saves the docking layout as a string, with a signal for applying it.
 */
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public interface IActiProLayoutSettingsManager
  {
    string GetLayout();
    void SaveLayout(string layout);
    ISimpleSignal ApplyLayout { get; }
  }
}
