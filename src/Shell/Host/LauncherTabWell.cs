/*
 * Entry point of the TabWell GUI launcher. Main passes the splash-screen window handle to
 * RunApplication, which composes a host from the Windows, simple GUI and Actipro mixin sets, reads
 * build-time serialized data from the executable's resources, runs the host, and maps the outcome
 * to a process exit code. A separate build step asserts that the string-based entry point in
 * LauncherTabWellCompileTimeConstants equals the one derived here from the method itself.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Build;
using JetBrains.Build.Serialization;
using JetBrains.Standalone.TabWell.BuildScript.Compile;
using JetBrains.UI.ExceptionReport;
using JetBrains.UI.SrcView.Application.Env;
using JetBrains.Util;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Application.ExceptionReport;
using JetBrains.Util.Interop;

namespace JetBrains.Standalone.TabWell.Shell.Host
{
  public static class LauncherTabWell
  {
    [NotNull]
    public static readonly AssemblyQualifiedTypeMemberName MainMethod =
      new AssemblyQualifiedTypeMemberName(() => Main(0UL));

    [NotNull, System.Obsolete("Use MainMethod.")]
    public static readonly AssemblyQualifiedTypeMemberName MainMethodScattered = MainMethod;

    [PublicAPI]
    // ReSharper disable once InconsistentNaming
    public static unsafe int Main(ulong hwndSplashScreen)
    {
      // The ulong handle is reinterpreted as a native pointer, so zero becomes a null pointer.
      return RunApplication((void*)hwndSplashScreen);
    }

    [PublicAPI]
    [System.Obsolete("Use Main.")]
    public static int MainScattered(ulong hwndSplashScreen)
    {
      return Main(hwndSplashScreen);
    }

    // ReSharper disable InconsistentNaming
    public static unsafe int RunApplication([CanBeNull] void* hwndSplashScreen) // ReSharper restore InconsistentNaming
    {
      ClrHelpers.EnableMultithreadedJit();
      // Installs shell-less exception reporting before the host is built, and only when the
      // report-exceptions mode is on.
      if (Application.ExceptionReport.IsModeReportExceptionsComponent.IsModeReportExceptionsCore)
        ShellLessExceptionReporting.CreateAndInstallWithoutContext();

      bool started = !WindowsStandaloneTabWellApplicationHost.OnWindowsInteractiveTabWellGuiEngine(
        JetHost.New)
        .OnBuildTimeSerializedDataInExeResourcesOnScatteredPackages()
        .WithExternalSplashScreen(hwndSplashScreen)
        .CreateAndRun().IsWithErrors();

      // Returns 0 when the run finishes without errors. Otherwise it returns 0x80004005, the
      // Windows E_FAIL HRESULT, which is negative as a signed int.
      return started ? 0 : unchecked((int)0x80004005);
    }

    [BuildStep]
    [SuppressMessage("ReSharper", "UseStringInterpolation")]
    public static IEnumerable<StandaloneLauncherHostArtifact> ValidateCompileTimeConstants(ILogger logger)
    {
      // This check ensures LauncherTabWellCompileTimeConstants and LauncherTabWell are in sync.
      if (!LauncherTabWellCompileTimeConstants.MainMethod.Equals(MainMethod.AsBareAssemblyName()))
        logger.LogAssertion("Invalid TabWell MainMethod compile-time constant: {0} ≠ {1}.", LauncherTabWellCompileTimeConstants.MainMethod, MainMethod.AsBareAssemblyName());

      // Produces no artifacts; the step exists only for its assertion.
      yield break;
    }
  }
}
