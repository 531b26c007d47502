// Stand-in for the small controls: pixel snapper, property grid, and the default dock site style put into the application's resources.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;

namespace ActiproSoftware.Windows.Controls
{
  public class PixelSnapper : Decorator
  {
    public PixelSnapper()
    {
      SnapsToDevicePixels = true;
      UseLayoutRounding = true;
    }
  }

  internal static class DefaultStyles
  {
    [ModuleInitializer]
    internal static void Register()
    {
      try { AddDockSiteStyle(); }
      catch (Exception) { } // no WPF here (Mono): there is no application to style
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddDockSiteStyle()
    {
      var app = Application.Current;
      if (app != null && !app.Resources.Contains(typeof(DockSite))) app.Resources[typeof(DockSite)] = DockSite.DefaultStyle;
    }
  }
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
  public class PropertyGrid : Control
  {
    public object SelectedObject { get; set; }
    public bool IsSummaryVisible { get; set; }
    public bool IsReadOnly { get; set; }
  }
}

namespace System.Runtime.CompilerServices
{
  internal sealed class ModuleInitializerAttribute : Attribute { }
}
