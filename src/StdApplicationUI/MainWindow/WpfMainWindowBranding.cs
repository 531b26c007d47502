/*
 * Keeps the main WPF window's icon and title in step with an optional branding source and a
 * settable caption. Whenever the window property gets a window, the icon is set and the title
 * rebuilt. Whenever the caption changes, the title is rebuilt on the current window, if there is
 * one.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Environment;
using JetBrains.DataFlow;
using JetBrains.UI.Components;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow
{
  [EnvironmentComponent]
  public class WpfMainWindowBranding
  {
    private const string AdminTitleSuffix = " (Administrator)";
    private readonly IWpfMainWindow myMainWindow;
    [CanBeNull] private readonly IWindowBranding myBranding;
    private readonly IProperty<string> myCaption;

    /// <summary>
    /// The lifetime ends both subscriptions. Branding may be null, and then no icon is set and a
    /// fixed product name is used.
    /// </summary>
    public WpfMainWindowBranding([NotNull] Lifetime lifetime, [NotNull] IWpfMainWindow mainWindow, IWindowBranding branding = null)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (mainWindow == null) throw new ArgumentNullException("mainWindow");

      myMainWindow = mainWindow;
      myBranding = branding;
      myCaption = new Property<string>("WpfMainWindowBranding.Caption");

      myMainWindow.MainWpfWindow.ForEachValue(lifetime, (lt, window) => UpdateBranding(window));
      // Set before any window exists, the caption is dropped here but picked up later by
      // UpdateBranding from Caption.Value.
      myCaption.Change.Advise(lifetime, args => UpdateTitle(args.HasNew ? args.New : null));
    }

    public IProperty<string> Caption
    {
      get { return myCaption; }
    }

    protected virtual string GetTitleSuffix()
    {
      return null;
    }

    private void UpdateBranding(System.Windows.Window window)
    {
      if (window == null)
        return;

      if (myBranding != null)
        myBranding.SetIconWpf(window);

      UpdateTitle(Caption.Value);
    }

    private void UpdateTitle(string caption)
    {
      var window = myMainWindow.MainWpfWindow.Value;
      if (window == null)
        return;

      window.Title = BuildTitle(caption);
    }

    /// <summary>
    /// Joins the caption, the branding names, any suffix and the elevation marker; for example
    /// caption "a.txt", company "Co", product "Prod", no suffix and elevated gives "a.txt – Co Prod
    /// (Administrator)".
    /// </summary>
    private string BuildTitle(string caption)
    {
      var builder = new StringBuilder();

      if (!string.IsNullOrEmpty(caption))
      {
        builder.Append(caption);
        builder.Append(" – ");
      }

      string companyAndProduct = myBranding != null
        ? myBranding.CompanyName + " " + myBranding.ProductDisplayName
        : "JetBrains Product";
      builder.Append(companyAndProduct);

      var titleSuffix = GetTitleSuffix();
      // The base suffix is null, so only an override adds one.
      if (!string.IsNullOrEmpty(titleSuffix))
      {
        builder.Append(" ");
        builder.Append(titleSuffix);
      }

      if (ProcessUtil.IsRunningElevated())
        builder.Append(AdminTitleSuffix);

      return builder.ToString();
    }
  }
}
