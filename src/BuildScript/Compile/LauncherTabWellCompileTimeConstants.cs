/*
 * Names the TabWell launcher entry point as plain strings for the type, method and assembly. The
 * ValidateCompileTimeConstants build step in LauncherTabWell checks these against the method it
 * takes from code.
 */
using JetBrains.Annotations;
using JetBrains.Build.Serialization;
using JetBrains.Metadata.Utils;

namespace JetBrains.Standalone.TabWell.BuildScript.Compile
{
  public static class LauncherTabWellCompileTimeConstants
  {
    [NotNull] public static readonly AssemblyQualifiedTypeMemberName MainMethod =
      new AssemblyQualifiedTypeMemberName("JetBrains.Standalone.TabWell.Shell.Host.LauncherTabWell", "Main",
        (AssemblyNameInfo) "JetBrains.Platform.Standalone.TabWell");

    /// <summary>
    /// Holds the same instance as MainMethod.
    /// </summary>
    [System.Obsolete("Use MainMethod.")] [NotNull]
    public static readonly AssemblyQualifiedTypeMemberName MainMethodScattered = MainMethod;
  }
}
