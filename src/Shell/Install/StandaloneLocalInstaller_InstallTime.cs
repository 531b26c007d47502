/*
 * Creates the install-time GUI launcher host artifact for the TabWell UI zone. It uses the
 * caller's product identity, the system shield icon and the entry point taken from
 * LauncherTabWell.MainMethod rather than its string counterpart.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Standalone.TabWell.Shell.Host;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.Shell.Install
{
  public static class StandaloneLocalInstaller_InstallTime
  {
    public static StandaloneLauncherHostArtifact CreateDefaultTabWellGuiHosts(ProductNameAndVersionArtifact product)
    {
      // Unlike the compile-time artifact, this one has no subplatform name, CPU sets or
      // "Scattered" naming prefix.
      return new StandaloneLauncherHostArtifact(
        ZonePart.FromType<IStandaloneTabWellUIZone>(),
        LauncherSubsystem.GUI, product, ByteArrayIcon.FromIcon(System.Drawing.SystemIcons.Shield),
        LauncherTabWell.MainMethod, false, null, null);
    }
  }
}
