using System.ComponentModel;
using JetBrains.Application.Environment;
using JetBrains.DataFlow;
using JetBrains.UI.StdApplicationUI;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.MainWindow
{
  /// <summary>
  /// Turns a user close of the main window into an orderly application shutdown request.
  /// </summary>
  [EnvironmentComponent]
  public class WpfMainWindowCloseComponent
  {
    private readonly ReportsProductsAllowedToRun myReportsProductsAllowedToRun;
    private readonly ApplicationShutdownRequests myShutdowner;

    public WpfMainWindowCloseComponent(Lifetime lifetime, IWpfMainWindow wpfMainWindow,
      ReportsProductsAllowedToRun reportsProductsAllowedToRun, ApplicationShutdownRequests shutdowner)
    {
      myReportsProductsAllowedToRun = reportsProductsAllowedToRun;
      myShutdowner = shutdowner;

      wpfMainWindow.MainWpfWindow.ForEachValue_NotNull(lifetime, (lt, window) =>
      {
        // The handler is attached for as long as this window value lives and is removed when it
        // goes, so a replaced window keeps no stale handler. A null window has nothing to attach.
        lt.AddBracket(() => window.Closing += OnMainWindowClosing,
          () => window.Closing -= OnMainWindowClosing);
      });
    }

    private void OnMainWindowClosing(object sender, CancelEventArgs args)
    {
      // When the product has been permanently refused, the close goes ahead and no shutdown
      // request is made.
      if (myReportsProductsAllowedToRun.ProductCanBeStartedVerdict.Value.IsNegativePermanent())
        return;

      // The native close is cancelled, so the window closes only through the shutdown sequence.
      args.Cancel = true;
      myShutdowner.ShutdownRequested();
    }
  }
}
