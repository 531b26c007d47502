// Stand-in for the dock site layout serializer: writes and applies the tool windows' open state, state and side as XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
  public enum DockSiteSerializationBehavior { UseViewModels }
  public enum DockingWindowDeserializationBehavior { WindowsOnly, UseCacheOrCreateFromViewModels }

  // Entries of tool windows that the dock site doesn't have yet are kept, applied when such a window joins it, and saved meanwhile.
  public class DockSiteLayoutSerializer
  {
    private readonly Dictionary<string, XElement> myMissing = new Dictionary<string, XElement>();

    public DockSiteSerializationBehavior SerializationBehavior { get; set; }
    public DockingWindowDeserializationBehavior ToolWindowDeserializationBehavior { get; set; }
    public DockingWindowDeserializationBehavior DocumentWindowDeserializationBehavior { get; set; }

    /// <summary>
    /// Only each tool window's name, open flag, state and side are written. Unlike Actipro's
    /// serializer, sizes, floating positions and document windows are not kept.
    /// </summary>
    public string SaveToString(DockSite dockSite) =>
      new XElement("DockSiteLayout", new XElement("ToolWindows", dockSite.ToolWindows.Select(w => new XElement("ToolWindow",
        new XAttribute("Name", w.Name), new XAttribute("IsOpen", w.IsOpen), new XAttribute("State", w.State),
        new XAttribute("Direction", w.Dir))).Concat(myMissing.Values))).ToString(SaveOptions.DisableFormatting);

    public void LoadFromString(string layout, DockSite dockSite)
    {
      var entries = XElement.Parse(layout).Elements("ToolWindows").Elements("ToolWindow");
      myMissing.Clear();
      dockSite.WindowRegistered -= OnWindowRegistered;
      dockSite.WindowRegistered += OnWindowRegistered;
      foreach (var e in entries)
      {
        var name = (string)e.Attribute("Name") ?? "";
        var w = dockSite.ToolWindows.FirstOrDefault(t => t.Name == name);
        if (w == null) myMissing[name] = e;
        else Apply(e, w);
      }
    }

    private void OnWindowRegistered(object sender, DockingWindowEventArgs args)
    {
      if (!(args.Window is ToolWindow w) || !myMissing.TryGetValue(w.Name, out var e)) return;
      myMissing.Remove(w.Name);
      Apply(e, w);
    }

    private static void Apply(XElement e, ToolWindow w)
    {
      if (!Enum.TryParse((string)e.Attribute("State"), out DockingWindowState state)) state = w.State;
      if (!Enum.TryParse((string)e.Attribute("Direction"), out Direction dir)) dir = w.Dir;
      w.Move(state, dir);
      if ((bool?)e.Attribute("IsOpen") == true) w.Activate(false);
      else w.Close();
    }
  }
}
