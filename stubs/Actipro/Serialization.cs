// Stand-in for the dock site layout serializer: writes and applies the tool windows' open state, state and side as XML.
using System;
using System.Linq;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
  public enum DockSiteSerializationBehavior { UseViewModels }
  public enum DockingWindowDeserializationBehavior { WindowsOnly, UseCacheOrCreateFromViewModels }

  public class DockSiteLayoutSerializer
  {
    public DockSiteSerializationBehavior SerializationBehavior { get; set; }
    public DockingWindowDeserializationBehavior ToolWindowDeserializationBehavior { get; set; }
    public DockingWindowDeserializationBehavior DocumentWindowDeserializationBehavior { get; set; }

    public string SaveToString(DockSite dockSite) =>
      new XElement("DockSiteLayout", new XElement("ToolWindows", dockSite.ToolWindows.Select(w => new XElement("ToolWindow",
        new XAttribute("Name", w.Name), new XAttribute("IsOpen", w.IsOpen), new XAttribute("State", w.State),
        new XAttribute("Direction", w.Dir))))).ToString(SaveOptions.DisableFormatting);

    public void LoadFromString(string layout, DockSite dockSite)
    {
      foreach (var e in XElement.Parse(layout).Elements("ToolWindows").Elements("ToolWindow"))
      {
        var w = dockSite.ToolWindows.FirstOrDefault(t => t.Name == (string)e.Attribute("Name"));
        if (w == null) continue;
        if (!Enum.TryParse((string)e.Attribute("State"), out DockingWindowState state)) state = w.State;
        if (!Enum.TryParse((string)e.Attribute("Direction"), out Direction dir)) dir = w.Dir;
        w.Move(state, dir);
        if ((bool?)e.Attribute("IsOpen") == true) w.Activate(false);
        else w.Close();
      }
    }
  }
}
