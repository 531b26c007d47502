// Stand-in for the platform's host services: shutdown requests, the product's run verdict, host info, splash screen and component hiding.
using System;
using System.Runtime.InteropServices;
using JetBrains.DataFlow;
using JetBrains.DataFlow.StandardPreconditions;

namespace JetBrains.Application.Environment
{
  [EnvironmentComponent]
  public class ApplicationShutdownRequests
  {
    private readonly JetHostItems.Engine myEngine;
    public ApplicationShutdownRequests(JetHostItems.Engine engine) { myEngine = engine; }

    // Ends the host lifetime and shuts the application down.
    public void ShutdownRequested() { myEngine.Shutdown(); }
  }

  public sealed class ProductRunVerdict
  {
    private readonly bool myAllowed;
    private readonly bool myPermanent;

    public ProductRunVerdict(bool allowed, bool permanent)
    {
      myAllowed = allowed;
      myPermanent = permanent;
    }

    public bool IsNegativePermanent() { return !myAllowed && myPermanent; }
  }

  // Whether the licensing lets the product run; there is no licence here, so the verdict is a permanent no.
  [EnvironmentComponent]
  public class ReportsProductsAllowedToRun
  {
    public ReportsProductsAllowedToRun(Lifetime lifetime)
    {
      ProductCanBeStartedVerdict = new Property<ProductRunVerdict>(lifetime, "ProductCanBeStartedVerdict",
        new ProductRunVerdict(false, true), false, new ReadonlyToken("Only the licensing sets the verdict."));
    }

    public IProperty<ProductRunVerdict> ProductCanBeStartedVerdict { get; private set; }
  }
}

namespace JetBrains.Application
{
  public interface IProductInfo
  {
    string ProductTechnicalName { get; }
  }

  public interface IApplicationHost
  {
    IProductInfo HostProductInfo { get; }
  }

  [ShellComponent]
  public class ApplicationHost : IApplicationHost, IProductInfo
  {
    public IProductInfo HostProductInfo { get { return this; } }
    public string ProductTechnicalName { get { return "DotTabWell"; } }
  }
}

namespace JetBrains.Application.Components
{
  // A component implementing this is created in place of T: the engine creates no T.
  public interface IHideImplementation<T> {}
}

namespace JetBrains.Application.StdApplicationUI
{
  // The main window of a host without one; a UI host hides it with its own.
  [Environment.EnvironmentComponent]
  public class NullMainWindow {}
}

namespace JetBrains.UI.StdApplicationUI
{
  public interface IStandaloneApplicationTrait
  {
    string MainMenuActionID { get; }
    string MainToolbarActionID { get; }
  }
}

namespace JetBrains.UI.SrcView.Application.Env
{
  public interface IHideSplashScreen
  {
    void HideSplash(Action callback, IntPtr mainWindowHandle);
  }

  // Hides the launcher's splash screen, if it showed one, then calls back.
  [JetBrains.Application.ShellComponent]
  public class HideSplashScreen : IHideSplashScreen
  {
    private readonly JetBrains.Application.Environment.JetHostItems.Engine myEngine;
    public HideSplashScreen(JetBrains.Application.Environment.JetHostItems.Engine engine) { myEngine = engine; }

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hwnd, int command);

    public void HideSplash(Action callback, IntPtr mainWindowHandle)
    {
      if (myEngine.SplashScreen != IntPtr.Zero) ShowWindow(myEngine.SplashScreen, 0);
      callback();
    }
  }
}
