// Stand-in for the small controls: pixel snapper, property grid (the framework's own, hosted), and the default dock site style put into the application's resources.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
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

  // The framework's own property grid, hosted: it shows the selected object's properties and lets them be edited.
  public class PropertyGrid : WindowsFormsHost
  {
    private readonly System.Windows.Forms.PropertyGrid myGrid = new System.Windows.Forms.PropertyGrid();
    private object mySelectedObject;
    private bool myIsReadOnly;
    private TypeDescriptionProvider myReadOnlyProvider;

    public PropertyGrid()
    {
      Child = myGrid;
    }

    public object SelectedObject
    {
      get => mySelectedObject;
      set
      {
        mySelectedObject = value;
        Show();
      }
    }

    public bool IsSummaryVisible { get => myGrid.HelpVisible; set => myGrid.HelpVisible = value; }

    public bool IsReadOnly
    {
      get => myIsReadOnly;
      set
      {
        myIsReadOnly = value;
        Show();
      }
    }

    // While the grid is read-only, its object carries a ReadOnly attribute, which keeps its values readable but not editable.
    private void Show()
    {
      if (myReadOnlyProvider != null) TypeDescriptor.RemoveProvider(myReadOnlyProvider, myGrid.SelectedObject);
      myReadOnlyProvider = myIsReadOnly && mySelectedObject != null ? TypeDescriptor.AddAttributes(mySelectedObject, new ReadOnlyAttribute(true)) : null;
      myGrid.SelectedObject = mySelectedObject;
      myGrid.Refresh();
    }
  }
}

namespace System.Runtime.CompilerServices
{
  internal sealed class ModuleInitializerAttribute : Attribute { }
}
