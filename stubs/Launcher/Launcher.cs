// Stand-in for the native launcher: it starts the tab well application with no splash screen and
// returns the application's result as the process exit code.
using System;
using JetBrains.Standalone.TabWell.Shell.Host;

internal static class Launcher
{
  [STAThread]
  private static int Main()
  {
    return LauncherTabWell.Main(0);
  }
}
