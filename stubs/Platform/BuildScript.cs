// Stand-in for the platform's build script and launcher descriptions: build steps, zones, subplatforms and launcher artifacts as plain values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Build.Serialization;
using JetBrains.Metadata.Utils;

namespace JetBrains.Build
{
  [AttributeUsage(AttributeTargets.Method)] public sealed class BuildStepAttribute : Attribute {}
}

namespace JetBrains.Metadata.Utils
{
  public sealed class AssemblyNameInfo : IEquatable<AssemblyNameInfo>
  {
    public AssemblyNameInfo(AssemblyName name) { Name = name.Name; FullName = name.FullName; }

    public string Name { get; }
    public string FullName { get; }

    public static explicit operator AssemblyNameInfo(string name) { return new AssemblyNameInfo(new AssemblyName(name)); }

    public bool Equals(AssemblyNameInfo other) { return other != null && string.Equals(FullName, other.FullName, StringComparison.OrdinalIgnoreCase); }
    public override bool Equals(object obj) { return Equals(obj as AssemblyNameInfo); }
    public override int GetHashCode() { return StringComparer.OrdinalIgnoreCase.GetHashCode(FullName); }
    public override string ToString() { return FullName; }
  }
}

namespace JetBrains.Build.Serialization
{
  public sealed class AssemblyQualifiedTypeMemberName : IEquatable<AssemblyQualifiedTypeMemberName>
  {
    public AssemblyQualifiedTypeMemberName(string typeFullName, string memberName, AssemblyNameInfo assemblyName)
    {
      TypeFullName = typeFullName;
      MemberName = memberName;
      AssemblyName = assemblyName;
    }

    public AssemblyQualifiedTypeMemberName(Expression<Func<int>> call)
      : this(((MethodCallExpression) call.Body).Method) {}

    private AssemblyQualifiedTypeMemberName(MethodInfo method)
      : this(method.DeclaringType.FullName, method.Name, new AssemblyNameInfo(method.DeclaringType.Assembly.GetName())) {}

    public string TypeFullName { get; }
    public string MemberName { get; }
    public AssemblyNameInfo AssemblyName { get; }

    public AssemblyQualifiedTypeMemberName AsBareAssemblyName()
    {
      return new AssemblyQualifiedTypeMemberName(TypeFullName, MemberName, new AssemblyNameInfo(new AssemblyName(AssemblyName.Name)));
    }

    public bool Equals(AssemblyQualifiedTypeMemberName other)
    {
      return other != null && TypeFullName == other.TypeFullName && MemberName == other.MemberName && AssemblyName.Equals(other.AssemblyName);
    }

    public override bool Equals(object obj) { return Equals(obj as AssemblyQualifiedTypeMemberName); }
    public override int GetHashCode() { return (TypeFullName + "::" + MemberName).GetHashCode() ^ AssemblyName.GetHashCode(); }
    public override string ToString() { return TypeFullName + "::" + MemberName + ", " + AssemblyName; }
  }
}

namespace JetBrains.Util
{
  public sealed class RelativePath : IEquatable<RelativePath>
  {
    private RelativePath(string path) { Path = path; }

    public string Path { get; }

    public static explicit operator RelativePath(string path) { return new RelativePath(path); }

    public bool Equals(RelativePath other) { return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase); }
    public override bool Equals(object obj) { return Equals(obj as RelativePath); }
    public override int GetHashCode() { return StringComparer.OrdinalIgnoreCase.GetHashCode(Path); }
    public override string ToString() { return Path; }
  }
}

namespace JetBrains.Application.BuildScript
{
  public sealed class WaveInfo
  {
    private WaveInfo(Version version) { Version = version; }

    public static WaveInfo Current { get; } = new WaveInfo(typeof(WaveInfo).Assembly.GetName().Version);

    public Version Version { get; }

    public Version AsVersionSemantic() { return new Version(Version.Major, Version.Minor, Math.Max(0, Version.Build)); }
  }

  public sealed class ProductNameAndVersionArtifact
  {
    public ProductNameAndVersionArtifact(string companyNameShort, string companyNameLegal, string productName, Version version)
    {
      CompanyNameShort = companyNameShort;
      CompanyNameLegal = companyNameLegal;
      ProductName = productName;
      Version = version;
    }

    public string CompanyNameShort { get; }
    public string CompanyNameLegal { get; }
    public string ProductName { get; }
    public Version Version { get; }
  }
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IZone {}

  public interface IRequire<TZone> where TZone : IZone {}

  [AttributeUsage(AttributeTargets.Class)] public sealed class ZoneMarkerAttribute : Attribute {}

  public sealed class ZonePart
  {
    private ZonePart(Type zoneType) { ZoneType = zoneType; }

    public Type ZoneType { get; }

    public static ZonePart FromType<TZone>() where TZone : IZone { return new ZonePart(typeof(TZone)); }
  }
}

namespace JetBrains.Application.BuildScript.Solution
{
  public sealed class SubplatformName : IEquatable<SubplatformName>
  {
    public SubplatformName(Util.RelativePath relativePath) { RelativePath = relativePath; }

    public Util.RelativePath RelativePath { get; }

    public bool Equals(SubplatformName other) { return !ReferenceEquals(other, null) && RelativePath.Equals(other.RelativePath); }
    public override bool Equals(object obj) { return Equals(obj as SubplatformName); }
    public override int GetHashCode() { return RelativePath.GetHashCode(); }
    public override string ToString() { return RelativePath.ToString(); }

    public static bool operator ==(SubplatformName a, SubplatformName b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(SubplatformName a, SubplatformName b) { return !(a == b); }
  }

  public sealed class SubplatformOnSources
  {
    public SubplatformOnSources(SubplatformName name) { Name = name; }

    public SubplatformName Name { get; }
  }

  public sealed class AllAssembliesOnEverything
  {
    public AllAssembliesOnEverything(IReadOnlyCollection<SubplatformOnSources> subplatforms) { Subplatforms = subplatforms; }

    public IReadOnlyCollection<SubplatformOnSources> Subplatforms { get; }
  }
}

namespace JetBrains.Application.BuildScript.Install.Launcher
{
  public enum LauncherSubsystem { GUI }

  [Flags] public enum StandaloneLauncherCpuSets { Compatible32 = 1, CompatibleNet64 = 2 }

  public sealed class ByteArrayIcon
  {
    private ByteArrayIcon(byte[] bytes) { Bytes = bytes; }

    public byte[] Bytes { get; }

    public static ByteArrayIcon FromIcon(System.Drawing.Icon icon)
    {
      using (var stream = new MemoryStream())
      {
        icon.Save(stream);
        return new ByteArrayIcon(stream.ToArray());
      }
    }
  }

  public sealed class GuiLauncherNamingScheme
  {
    private GuiLauncherNamingScheme(string prefix) { Prefix = prefix; }

    public static GuiLauncherNamingScheme Instance { get; } = new GuiLauncherNamingScheme("");

    public string Prefix { get; }

    public GuiLauncherNamingScheme PrefixWith(string prefix) { return new GuiLauncherNamingScheme(prefix + Prefix); }
  }

  public class StandaloneLauncherHostArtifact
  {
    public StandaloneLauncherHostArtifact(ZonePart zone, LauncherSubsystem subsystem, ProductNameAndVersionArtifact product,
      ByteArrayIcon icon, AssemblyQualifiedTypeMemberName mainMethod, bool requiresElevation, string extraCommandLine,
      string workingDirectory)
    {
      Zone = zone;
      Subsystem = subsystem;
      Product = product;
      Icon = icon;
      MainMethod = mainMethod;
      RequiresElevation = requiresElevation;
      ExtraCommandLine = extraCommandLine;
      WorkingDirectory = workingDirectory;
    }

    public ZonePart Zone { get; }
    public LauncherSubsystem Subsystem { get; }
    public ProductNameAndVersionArtifact Product { get; }
    public ByteArrayIcon Icon { get; }
    public AssemblyQualifiedTypeMemberName MainMethod { get; }
    public bool RequiresElevation { get; }
    public string ExtraCommandLine { get; }
    public string WorkingDirectory { get; }
  }

  public sealed class StandaloneLauncherHostInPackageArtifact : StandaloneLauncherHostArtifact
  {
    public StandaloneLauncherHostInPackageArtifact(SubplatformName subplatformName, ZonePart zone, LauncherSubsystem subsystem,
      ProductNameAndVersionArtifact product, ByteArrayIcon icon, AssemblyQualifiedTypeMemberName mainMethod, bool requiresElevation,
      string extraCommandLine, string workingDirectory, string appConfigFile, string manifestFile, string splashScreenFile,
      string fileDescription, GuiLauncherNamingScheme namingScheme)
      : base(zone, subsystem, product, icon, mainMethod, requiresElevation, extraCommandLine, workingDirectory)
    {
      SubplatformName = subplatformName;
      AppConfigFile = appConfigFile;
      ManifestFile = manifestFile;
      SplashScreenFile = splashScreenFile;
      FileDescription = fileDescription;
      NamingScheme = namingScheme;
    }

    public SubplatformName SubplatformName { get; }
    public string AppConfigFile { get; }
    public string ManifestFile { get; }
    public string SplashScreenFile { get; }
    public string FileDescription { get; }
    public GuiLauncherNamingScheme NamingScheme { get; }
    public StandaloneLauncherCpuSets CpuSets { get; set; }
  }
}
