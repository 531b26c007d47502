/*
 * Tests how the TabWell GUI launcher host is described. The compile-time factory must yield
 * exactly one scattered host when the TabWell subplatform is present and none otherwise. The
 * install-time factory must describe the product it is given. The compiled main-method constant
 * must validate without logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Standalone.TabWell;
using JetBrains.Standalone.TabWell.BuildScript.Compile;
using JetBrains.Standalone.TabWell.Shell.Host;
using JetBrains.Standalone.TabWell.Shell.Install;
using JetBrains.Util;
using Xunit;

namespace TabWell.Tests
{
  public class BuildScriptTests
  {
    /// <summary>
    /// Keeps each log call as level plus message and ignores the exception, so a test can assert
    /// that nothing was logged.
    /// </summary>
    private sealed class RecordingLogger : ILogger
    {
      public readonly List<string> Messages = new List<string>();
      public void Log(string level, string message, Exception exception = null) { Messages.Add(level + " " + message); }
    }

    /// <summary>
    /// Wraps one source subplatform, named by a backslash-separated relative path, into the
    /// assembly set the compile-time factory inspects.
    /// </summary>
    private static AllAssembliesOnEverything Subplatform(string path)
    {
      return new AllAssembliesOnEverything(new[] { new SubplatformOnSources(new SubplatformName((RelativePath) path)) });
    }

    [Fact]
    public void ScatteredGuiHostIsDescribedWhenTabWellSubplatformIsPresent()
    {
      // Single throws unless the factory returns exactly one host, so this also checks the count.
      var host = StandaloneLocalInstaller_CompileTime.CreateDefaultTabWellGuiHostsScattered(Subplatform("Platform\\Standalone\\TabWell")).Single();
      Assert.Equal(new SubplatformName((RelativePath) "Platform\\Standalone\\TabWell"), host.SubplatformName);
      Assert.Equal(typeof(IStandaloneTabWellUIZone), host.Zone.ZoneType);
      Assert.Equal("DotTabWell", host.Product.ProductName);
      Assert.Equal(LauncherTabWellCompileTimeConstants.MainMethod, host.MainMethod);
      Assert.Equal("Scattered", host.NamingScheme.Prefix);
      // Equality needs exactly these two flags set, no more and no fewer.
      Assert.Equal(StandaloneLauncherCpuSets.Compatible32 | StandaloneLauncherCpuSets.CompatibleNet64, host.CpuSets);
      Assert.NotEmpty(host.Icon.Bytes);
    }

    [Fact]
    public void NoScatteredGuiHostWithoutTabWellSubplatform()
    {
      Assert.Empty(StandaloneLocalInstaller_CompileTime.CreateDefaultTabWellGuiHostsScattered(Subplatform("Platform\\Standalone\\Shell")));
    }

    [Fact]
    public void CompileTimeMainMethodMatchesTheBuiltEntryPoint()
    {
      var logger = new RecordingLogger();
      // Passes only if validation returns no problems and the logger received no messages.
      Assert.Empty(LauncherTabWell.ValidateCompileTimeConstants(logger));
      Assert.Empty(logger.Messages);
    }

    [Fact]
    public void InstallTimeGuiHostDescribesTheProduct()
    {
      var product = new ProductNameAndVersionArtifact("JetBrains", "JetBrains, Inc", "DotTabWell", new Version(1, 0, 0));
      var host = StandaloneLocalInstaller_InstallTime.CreateDefaultTabWellGuiHosts(product);
      // Reference identity: the host must hold the very product object passed in.
      Assert.Same(product, host.Product);
      Assert.Equal(typeof(IStandaloneTabWellUIZone), host.Zone.ZoneType);
      Assert.Equal(LauncherSubsystem.GUI, host.Subsystem);
      Assert.Equal(LauncherTabWell.MainMethod, host.MainMethod);
    }
  }
}
