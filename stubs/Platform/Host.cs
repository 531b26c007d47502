// Stand-in for the platform's host engine: runs the host mixins, starts the UI thread, creates the components and runs until shutdown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Environment.HostParameters
{
  public interface IJetHostMixin {}

  public enum HostInitLevels { FirstHostMixin }

  public interface IInitAppHostMixin : IJetHostMixin
  {
    void InitHost(Lifetime lifetime);
    HostInitLevels Priority { get; }
  }

  // An immutable list of host items.
  public sealed class HostItems : IEnumerable<IJetHostMixin>
  {
    private readonly IJetHostMixin[] myItems;
    public HostItems(IEnumerable<IJetHostMixin> items) { myItems = items.ToArray(); }
    public HostItems Concat(IEnumerable<IJetHostMixin> more) { return new HostItems(myItems.Concat(more)); }
    public IEnumerator<IJetHostMixin> GetEnumerator() { return ((IEnumerable<IJetHostMixin>) myItems).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}

namespace JetBrains.Application.Environment
{
  public static class JetHost
  {
    public static readonly JetHostItems.Empty New = new JetHostItems.Empty();
  }

  public abstract class JetHostItems
  {
    protected JetHostItems(HostItems items) { Items = items; }
    public HostItems Items { get; private set; }

    public sealed class Empty : JetHostItems
    {
      public Empty() : base(new HostItems(new IJetHostMixin[0])) {}
    }

    public sealed class RunResult
    {
      private readonly bool myWithErrors;
      public RunResult(bool withErrors) { myWithErrors = withErrors; }
      public bool IsWithErrors() { return myWithErrors; }
    }

    // Runs its items as a host; one run per engine.
    public sealed class Engine : JetHostItems
    {
      private static readonly ILogger ourLog = Logger.GetLogger(typeof(JetHostItems));
      private bool myCatalogFromExeFolder;
      private LifetimeDefinition myHost;
      internal Action StopUi;

      public Engine(HostItems items) : base(items) {}

      internal IntPtr SplashScreen { get; private set; }

      // The component catalog becomes the exe's packages: the loaded assemblies from the exe's folder.
      public Engine OnBuildTimeSerializedDataInExeResourcesOnScatteredPackages()
      {
        myCatalogFromExeFolder = true;
        return this;
      }

      public unsafe Engine WithExternalSplashScreen(void* hwnd)
      {
        SplashScreen = (IntPtr) hwnd;
        return this;
      }

      public RunResult CreateAndRun()
      {
        myHost = Lifetimes.Define(Lifetime.Eternal, "JetHost");
        var ok = false;
        try
        {
          foreach (var mixin in Items.OfType<IInitAppHostMixin>().OrderBy(m => m.Priority))
            mixin.InitHost(myHost.Lifetime);
          object app;
          try { app = WpfHostLoop.CreateApplication(this); }
          catch (Exception e)
          {
            ourLog.Log("ERROR", "WPF could not start, so the host cannot run the UI: " + e.Message);
            return new RunResult(true);
          }
          if (!CreateComponents()) return new RunResult(true);
          WpfHostLoop.Run(app);
          ok = true;
        }
        catch (Exception e) { ourLog.Log("ERROR", "The host run failed.", e); }
        finally { myHost.Terminate(); }
        return new RunResult(!ok);
      }

      // Ends the host lifetime, then the UI loop.
      internal void Shutdown()
      {
        myHost.Terminate();
        if (StopUi != null) StopUi();
      }

      private IEnumerable<Type> Marked(Type attribute)
      {
        var platform = typeof(JetHost).Assembly;
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          if (assembly.IsDynamic || assembly != platform && assembly.GetReferencedAssemblies().All(n => n.Name != platform.GetName().Name)) continue;
          if (myCatalogFromExeFolder && !assembly.Location.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) continue;
          Type[] types;
          try { types = assembly.GetTypes(); }
          catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
          foreach (var type in types)
            if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.IsDefined(attribute, false))
              yield return type;
        }
      }

      private static ConstructorInfo Ctor(Type type) { return type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First(); }

      // Creates the environment, then the shell components, each once its parameters can be met.
      private bool CreateComponents()
      {
        var types = Marked(typeof(EnvironmentComponentAttribute)).Concat(Marked(typeof(ShellComponentAttribute))).Distinct().ToList();
        var hidden = types.SelectMany(t => t.GetInterfaces())
          .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHideImplementation<>))
          .Select(i => i.GetGenericArguments()[0]).ToList();
        var pending = types.Where(t => !hidden.Contains(t)).ToList();
        var made = new List<object> {this};
        var ok = true;
        object[] args;
        for (var progress = true; progress;)
        {
          progress = false;
          foreach (var type in pending)
          {
            if (Unmet(type, pending, made, out args) != null) continue;
            pending.Remove(type);
            progress = true;
            try { made.Add(Ctor(type).Invoke(args)); }
            catch (Exception e)
            {
              ok = false;
              ourLog.Log("ERROR", "Component " + type.FullName + " failed.", e is TargetInvocationException ? e.InnerException : e);
            }
            break;
          }
        }
        foreach (var type in pending)
          ourLog.Log("ERROR", "Component " + type.FullName + " cannot be created: no component for its " + Unmet(type, pending, made, out args) + ".");
        return ok && pending.Count == 0;
      }

      // Null when every parameter can be met now (args holds them); else the one that can't.
      [CanBeNull]
      private string Unmet(Type type, List<Type> pending, List<object> made, out object[] args)
      {
        var parameters = Ctor(type).GetParameters();
        args = new object[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
          var p = parameters[i];
          var t = p.ParameterType;
          if (t == typeof(Lifetime)) { args[i] = myHost.Lifetime; continue; }
          var many = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>);
          var item = many ? t.GetGenericArguments()[0] : t;
          var waits = pending.Any(c => c != type && item.IsAssignableFrom(c));
          var found = made.Where(item.IsInstanceOfType).ToArray();
          if (many && !waits)
          {
            var array = Array.CreateInstance(item, found.Length);
            Array.Copy(found, array, found.Length);
            args[i] = array;
          }
          else if (!many && found.Length > 0) args[i] = found[0];
          else if (waits || !(p.IsOptional || p.HasDefaultValue || p.IsDefined(typeof(CanBeNullAttribute), false))) return p.Name + " (" + t.Name + ")";
        }
        return null;
      }
    }
  }

  // Every use of WPF types sits here, so a runtime without WPF fails at the call, not when loading the engine.
  internal static class WpfHostLoop
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static object CreateApplication(JetHostItems.Engine engine)
    {
      var app = new System.Windows.Application {ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose};
      engine.StopUi = app.Shutdown;
      return app;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Run(object app) { ((System.Windows.Application) app).Run(); }
  }

  public static class WindowsApplicationHost
  {
    public static class Sets
    {
      /// <summary>
      /// Empty in this stub, so adding this set gives a host no mixins, whereas the platform's
      /// common Windows set supplies the host mixins it names.
      /// </summary>
      public static readonly IJetHostMixin[] WindowsApplicationCommonSet = new IJetHostMixin[0];
    }
  }
}

namespace JetBrains.UI.SrcView.Application.Env
{
  public static class WindowsSimpleGuiApplicationHost
  {
    public static class Sets
    {
      /// <summary>
      /// Empty in this stub, so adding this set gives a host no mixins, whereas the platform's
      /// simple GUI add-on set supplies host mixins.
      /// </summary>
      public static readonly IJetHostMixin[] GuiInteractiveSimpleAddonSet = new IJetHostMixin[0];
    }
  }
}

namespace JetBrains.Platform.ActiproActivator
{
  public static class ActiproActivator
  {
    // Advertises the docking controls' licence to them; there is none here, so it fails.
    public static void Advertise()
    {
      throw new InvalidOperationException("No Actipro licence is available to advertise.");
    }
  }
}

namespace JetBrains.Util.Interop
{
  public static class ClrHelpers
  {
    // Starts background JIT compilation, profiled into the temp folder.
    public static void EnableMultithreadedJit()
    {
      System.Runtime.ProfileOptimization.SetProfileRoot(Path.GetTempPath());
      System.Runtime.ProfileOptimization.StartProfile("TabWell.jitprofile");
    }
  }
}

namespace JetBrains.Application.ExceptionReport
{
  public static class IsModeReportExceptionsComponent
  {
    /// The standalone host always reports exceptions.
    public const bool IsModeReportExceptionsCore = true;
  }
}

namespace JetBrains.UI.ExceptionReport
{
  public static class ShellLessExceptionReporting
  {
    private static bool ourInstalled;

    // Logs the AppDomain's unhandled exceptions through the logger.
    public static void CreateAndInstallWithoutContext()
    {
      if (ourInstalled) return;
      ourInstalled = true;
      AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        Logger.Root.Log("FATAL", "Unhandled exception.", args.ExceptionObject as Exception);
    }
  }
}
