/*
 * Wraps an Actipro property grid control. The wrapper forwards the selected object, summary
 * visibility and read-only flag to the control and exposes the control itself as a UIElement that
 * callers place in their own visual tree.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using System;
using System.Windows;

namespace JetBrains.Standalone.TabWell.PropertyGrid
{
  public class PropertyGrid
  {
    readonly ActiproSoftware.Windows.Controls.PropertyGrid.PropertyGrid myPropertyGrid;
    public PropertyGrid([NotNull] Lifetime lifetime)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");

      myPropertyGrid = new ActiproSoftware.Windows.Controls.PropertyGrid.PropertyGrid();
      // When the lifetime ends, the selected object is cleared, so the grid no longer refers to
      // the instance it was showing.
      lifetime.AddAction(() => myPropertyGrid.SelectedObject = null);
    }

    public object Instance
    {
      get { return myPropertyGrid.SelectedObject; }
      set { myPropertyGrid.SelectedObject = value; }
    }

    public bool IsSummaryVisible
    {
      get { return myPropertyGrid.IsSummaryVisible; }
      set { myPropertyGrid.IsSummaryVisible = value; }
    }

    public bool IsReadOnly
    {
      get { return myPropertyGrid.IsReadOnly; }
      set { myPropertyGrid.IsReadOnly = value; }
    }

    /// <summary>
    /// Returns the same control on every call, so it can sit in only one place in a visual tree at
    /// a time.
    /// </summary>
    public UIElement UIElement { get { return myPropertyGrid; } }
  }
}
