/*
 * Checks that a layout saved through one ActiProLayoutSettingsManager is read back by a second
 * manager over the same SettingsStore, and that a fresh store yields an empty layout.
 */
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using Xunit;

namespace TabWell.Tests
{
  public class LayoutSettingsTests
  {
    [Fact]
    public void SavedLayoutIsReadBackThroughAnotherBindingOfTheStore()
    {
      var store = new SettingsStore();
      new ActiProLayoutSettingsManager(Lifetime.Eternal, store).SaveLayout("<DockSite />");
      Assert.Equal("<DockSite />", new ActiProLayoutSettingsManager(Lifetime.Eternal, store).GetLayout());
    }

    [Fact]
    public void LayoutIsEmptyBeforeAnySave()
    {
      Assert.Equal("", new ActiProLayoutSettingsManager(Lifetime.Eternal, new SettingsStore()).GetLayout());
    }
  }
}
