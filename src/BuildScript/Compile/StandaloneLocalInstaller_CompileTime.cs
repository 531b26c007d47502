/*
 * A build step that yields one GUI launcher host artifact when the TabWell subplatform is among
 * the source subplatforms, and yields nothing otherwise. The artifact combines a product identity
 * built from the current wave version, the TabWell UI zone, the system shield icon and the
 * string-named entry point from LauncherTabWellCompileTimeConstants.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Build;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.BuildScript.Compile
{
  public static class StandaloneLocalInstaller_CompileTime
  {
    [BuildStep]
    public static IEnumerable<StandaloneLauncherHostInPackageArtifact> CreateDefaultTabWellGuiHostsScattered(
      [NotNull] AllAssembliesOnEverything allass)
    {
      var snameTabWell = new SubplatformName((RelativePath) "Platform\\Standalone\\TabWell");

      // FirstOrDefault gives null when no source subplatform has this name, so the sequence ends
      // up empty. If several share the name, only the first is used.
      SubplatformOnSources subTabWell =
        allass.Subplatforms.OfType<SubplatformOnSources>().Where(sub => sub.Name == snameTabWell).FirstOrDefault();

      if (subTabWell != null)
      {
        ProductNameAndVersionArtifact product = new ProductNameAndVersionArtifact(
          "JetBrains", "JetBrains, Inc", "DotTabWell", WaveInfo.Current.AsVersionSemantic());

        // The naming scheme adds the "Scattered" prefix to launcher names, and CpuSets combines
        // the 32-bit and 64-bit .NET flags.
        yield return new StandaloneLauncherHostInPackageArtifact(subTabWell.Name,
          ZonePart.FromType<IStandaloneTabWellUIZone>(),
          LauncherSubsystem.GUI, product, ByteArrayIcon.FromIcon(System.Drawing.SystemIcons.Shield),
          LauncherTabWellCompileTimeConstants.MainMethod, false, null, null, null, null, null, null,
          GuiLauncherNamingScheme.Instance.PrefixWith("Scattered"))
        {
          CpuSets = StandaloneLauncherCpuSets.Compatible32 | StandaloneLauncherCpuSets.CompatibleNet64
        };
      }
    }
  }
}
