/*
 * Settings key under the layout settings that holds the dock site's layout as a single string,
 * empty by default.
 */
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Settings;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
[SettingsKey(typeof(LayoutSettings), "Location, size, state for tool windows managed by the DockSite.")]
public class DockSiteLayoutSettings
{
    [SettingsEntry("", "Layout XML")]
    public string Layout;
}
}
