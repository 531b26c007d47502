/*
 * Tests the Windows TabWell GUI engine: its item order, its null check, and the Actipro mixin's
 * priority and logged licence failure. On Mono only, it checks that the launcher's Main runs that
 * mixin before WPF fails to start. Standard-error output is captured to check what was logged.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.DataFlow;
using JetBrains.Standalone.TabWell.Shell.Host;
using JetBrains.UI.SrcView.Application.Env;
using Xunit;

namespace TabWell.Tests
{
  public class HostTests
  {
    /// <summary>
    /// Redirects Console.Error to a synchronized in-memory writer while the action runs and
    /// restores the old writer in finally, so a throwing action cannot leave the redirect in place;
    /// the exception then propagates and no text is returned.
    /// </summary>
    private static string CaptureStandardError(Action action)
    {
      var old = Console.Error;
      var writer = new StringWriter();
      Console.SetError(TextWriter.Synchronized(writer));
      try { action(); }
      finally { Console.SetError(old); }
      return writer.ToString();
    }

    [Fact]
    public void GuiEngineHoldsCallerItemsThenCommonSimpleGuiAndActiproSets()
    {
      var engine = WindowsStandaloneTabWellApplicationHost.OnWindowsInteractiveTabWellGuiEngine(JetHost.New);
      var expected = WindowsApplicationHost.Sets.WindowsApplicationCommonSet
        .Concat(WindowsSimpleGuiApplicationHost.Sets.GuiInteractiveSimpleAddonSet)
        .Concat(WindowsStandaloneTabWellApplicationHost.Sets.GuiInteractiveActiProAddonSet);
      // Arrays are compared element by element, so order matters as well as content.
      Assert.Equal(expected.ToArray(), engine.Items.ToArray());
      Assert.IsType<ActiproControlsHostMixin>(engine.Items.Last());
    }

    [Fact]
    public void GuiEngineRefusesNullInput()
    {
      Assert.Throws<ArgumentNullException>(() => WindowsStandaloneTabWellApplicationHost.OnWindowsInteractiveTabWellGuiEngine(null));
    }

    [Fact]
    public void ActiproMixinComesFirstAndLogsTheLicenceFailure()
    {
      var mixin = (IInitAppHostMixin) JetHost.New.OnWindowsInteractiveTabWellGuiEngine().Items.Last();
      Assert.Equal(HostInitLevels.FirstHostMixin, mixin.Priority);
      var log = CaptureStandardError(() => mixin.InitHost(Lifetimes.Define(Lifetime.Eternal, "Test").Lifetime));
      Assert.Contains("No Actipro licence", log);
    }

    [Fact]
    public void StartRunsTheMixinsThenFailsForWantOfWpf()
    {
      // Returns early, passing without any checks, on every runtime other than Mono.
      if (Type.GetType("Mono.Runtime") == null) return;
      // unchecked lets a hex literal above int.MaxValue become a negative int to compare with
      // Main's exit code.
      var log = CaptureStandardError(() => Assert.Equal(unchecked((int) 0x80004005), LauncherTabWell.Main(0)));
      Assert.True(log.IndexOf("No Actipro licence", StringComparison.Ordinal) < log.IndexOf("WPF could not start", StringComparison.Ordinal));
    }
  }
}
