// Stand-in for the platform's file paths, settings folder, throw-away files and small collection and string helpers: real files, plain loops.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Util
{
  public sealed class FileSystemPath
  {
    private FileSystemPath(string path) { FullPath = path; }

    public string FullPath { get; }
    public bool IsEmpty { get { return FullPath.Length == 0; } }
    public bool IsAbsolute { get { return !IsEmpty && Path.IsPathRooted(FullPath); } }
    public bool ExistsDirectory { get { return !IsEmpty && Directory.Exists(FullPath); } }
    public bool ExistsFile { get { return !IsEmpty && File.Exists(FullPath); } }

    // A string that is no valid path gives the empty path.
    public static FileSystemPath TryParse(string path)
    {
      try { return new FileSystemPath(string.IsNullOrEmpty(path) || Path.GetFullPath(path) == null ? "" : path); }
      catch (Exception) { return new FileSystemPath(""); }
    }

    public FileSystemPath Combine(string name) { return new FileSystemPath(Path.Combine(FullPath, name)); }
    public void CreateDirectory() { Directory.CreateDirectory(FullPath); }
    public Stream OpenStream(FileMode mode, FileAccess access, FileShare share) { return new FileStream(FullPath, mode, access, share); }

    public void ReadStream(Action<Stream> action)
    {
      using (var stream = OpenStream(FileMode.Open, FileAccess.Read, FileShare.Read))
        action(stream);
    }
  }

  public static class EmptyList<T>
  {
    public static readonly IList<T> InstanceList = new ReadOnlyCollection<T>(new T[0]);
  }

  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  public static class EnumEx
  {
    public static bool? ToBool(string value)
    {
      bool result;
      return bool.TryParse(value, out result) ? result : (bool?) null;
    }
  }

  public static class StringUtil
  {
    public static bool IsEmpty(string value) { return string.IsNullOrEmpty(value); }

    public static bool IsNullOrEmpty(this string value) { return string.IsNullOrEmpty(value); }
  }

  public static class CollectionUtil
  {
    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
      foreach (var item in items) action(item);
    }

    public static bool HasAtLeast<T>(this IEnumerable<T> items, int count) { return count <= 0 || items.Skip(count - 1).Any(); }

    public static bool IsSingle<T>(this IEnumerable<T> items) { return items.Take(2).Count() == 1; }

    public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
      TValue value;
      return dictionary.TryGetValue(key, out value) ? value : defaultValue;
    }
  }
}

namespace JetBrains.DataStructures
{
  public static class ImmutableArrayEx
  {
    public static IReadOnlyList<T> ToImmutableArray<T>(this IEnumerable<T> items) { return Array.AsReadOnly(items.ToArray()); }
  }
}

namespace JetBrains.Util.FilePersistence
{
  // A small file whose content may be lost: a failed save or load is logged and ignored.
  public class SafeFileThrowAwayAccess
  {
    private readonly FileSystemPath myPath;

    public SafeFileThrowAwayAccess(FileSystemPath path) { myPath = path; }

    public void Save(Action<BinaryWriter> write)
    {
      Logger.CatchSilent(() =>
      {
        var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer)) write(writer);
        Directory.CreateDirectory(Path.GetDirectoryName(myPath.FullPath));
        File.WriteAllBytes(myPath.FullPath, buffer.ToArray());
      });
    }

    // The reader runs only on a file that exists; what it read before a failure stays with the caller.
    public void Load(Action<BinaryReader> read)
    {
      if (!myPath.ExistsFile) return;
      Logger.CatchSilent(() =>
      {
        using (var reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(myPath.FullPath)))) read(reader);
      });
    }
  }
}

namespace JetBrains.Application.Environment.Components
{
  [ShellComponent]
  public class ProductSettingsLocation
  {
    private readonly IApplicationHost myHost;

    public ProductSettingsLocation(IApplicationHost host) { myHost = host; }

    public FileSystemPath GetUserSettingsNonRoamingDir()
    {
      return FileSystemPath.TryParse(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
        myHost.HostProductInfo.ProductTechnicalName));
    }
  }
}
