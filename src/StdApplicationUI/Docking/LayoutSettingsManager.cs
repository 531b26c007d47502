/*
 * Persists the main window's state and position and the tool-window layout under the user's
 * non-roaming settings folder. State and position go to small binary files through
 * SafeFileThrowAwayAccess, and code defaults are used when those files cannot be loaded. The
 * layout text is cached in memory and kept in a UTF-8 XML file, opened through a retry loop that
 * gives up after roughly half a second. ApplyLayout is a signal tied to the component's lifetime.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.UI.Extensions;
using JetBrains.UI.Settings;
using JetBrains.UI.StdApplicationUI.Docking;
using JetBrains.Util;
using JetBrains.Util.DataStructures;
using JetBrains.Application.Environment.Components;
using JetBrains.Util.FilePersistence;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  [ShellComponent]
  public class LayoutSettingsManager : ILayoutSettingsManager
  {
    private const string MainWindowStateFileName = "winstate.prm";
    private const string MainWindowPositionFileName = "winpos.prm";
    private const string ToolWindowsLayoutFileName = "ToolWindowsLayout.xml";

    /// <summary>
    /// Used by GetDefaultWindowPosition: a zero offset relative to the main window and a 1024×768
    /// size.
    /// </summary>
    private const int DefaultWindowPositionX = 0;
    private const int DefaultWindowPositionY = 0;
    private const int DefaultWindowWidth = 1024;
    private const int DefaultWindowHeight = 768;

    private readonly FileSystemPath mySettingsFolder;
    private readonly SafeFileThrowAwayAccess myStateFile;
    private readonly SafeFileThrowAwayAccess myPositionFile;
    private readonly FileSystemPath myLayoutFilePath;

    /// <summary>
    /// The last layout read or saved. It stays null until one of those succeeds, in which case
    /// GetLayout falls back to DefaultLayout.
    /// </summary>
    [CanBeNull]
    private string myCurrentLayout;

    public LayoutSettingsManager([NotNull] Lifetime lifetime,
      [NotNull] ProductSettingsLocation productSettingsLocation)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (productSettingsLocation == null) throw new ArgumentNullException("productSettingsLocation");
      mySettingsFolder = productSettingsLocation.GetUserSettingsNonRoamingDir();
      myStateFile = new SafeFileThrowAwayAccess(mySettingsFolder.Combine(MainWindowStateFileName));
      myPositionFile = new SafeFileThrowAwayAccess(mySettingsFolder.Combine(MainWindowPositionFileName));
      myLayoutFilePath = mySettingsFolder.Combine(ToolWindowsLayoutFileName);
      ApplyLayout = new SimpleSignal(lifetime, "ApplyLayoutSignal");
    }

    [NotNull]
    protected virtual string DefaultLayout
    {
      get { return String.Empty; }
    }

    protected virtual WindowState DefaultWindowState
    {
      get { return WindowState.Normal; }
    }

    public virtual OwnedDialogPosition GetDefaultWindowPosition()
    {
      return new OwnedDialogPosition(
        new PointRelativeToMainWindow() {Value = new Vector(DefaultWindowPositionX, DefaultWindowPositionY)},
        new Size(DefaultWindowWidth, DefaultWindowHeight));
    }

    [NotNull]
    public virtual string GetLayout()
    {
      // If the path is not absolute, the folder is missing or the file is missing, the disk is not
      // touched and the cached or default layout is returned.
      if (!myLayoutFilePath.IsAbsolute || !mySettingsFolder.ExistsDirectory || !myLayoutFilePath.ExistsFile)
        return myCurrentLayout ?? DefaultLayout;

      string layout = null;
      // Stream-based reader/writer is less efficient but safer then FileHelper.Text.
      OpenLayoutStream(FileMode.Open, FileAccess.Read, FileShare.Read, stream =>
      {
        using (var reader = new StreamReader(stream, Encoding.UTF8))
          layout = reader.ReadToEnd();

        myCurrentLayout = layout;
      });
      // layout stays null when every open attempt failed or the read threw inside the logged
      // action. In that case the cached value, then the default, is used.
      return layout ?? myCurrentLayout ?? DefaultLayout;
    }

    public virtual void SaveLayout([NotNull] string layout)
    {
      if (layout == null) throw new ArgumentNullException("layout");
      // The cache is set before writing, so a failed write still leaves the new layout available
      // in memory. A later GetLayout reads the disk first whenever the file exists.
      myCurrentLayout = layout;
      // Any failure, including the non-absolute path exception, is logged and swallowed, so
      // callers never see it.
      Logger.CatchSilent(() =>
      {
        if (!myLayoutFilePath.IsAbsolute)
          throw new InvalidOperationException("The path is not absolute").WithSensitiveData("Path",
            myLayoutFilePath.FullPath);
        if (!mySettingsFolder.ExistsDirectory)
          mySettingsFolder.CreateDirectory();
        // Stream-based reader/writer is less efficient but safer then FileHelper.Text.
        OpenLayoutStream(FileMode.Create, FileAccess.Write, FileShare.None, stream =>
        {
          // FileMode.Create replaces any previous file content, so an older, longer layout leaves
          // no trailing text.
          using (var writer = new StreamWriter(stream, Encoding.UTF8))
            writer.Write(layout);
        });
      });
    }

    /// <summary>
    /// Opens the layout file and runs action on the stream, retrying while no more than 512 ms have
    /// passed since entry. Sleeps double between attempts: 8, 16, 32, 64, 128, 256 ms, about 504 ms
    /// in total. Exceptions thrown by action itself are logged by Logger.Catch and count as
    /// success, so only failures to open the file are retried.
    /// </summary>
    private void OpenLayoutStream(FileMode mode, FileAccess access, FileShare share, Action<Stream> action)
    {
      var enterTime = Environment.TickCount;
      var delay = 8;
      // Subtracting TickCount values gives the right elapsed time even when the counter wraps
      // around.
      while (Environment.TickCount - enterTime <= 512) // We've done our best and it really isn't needed.
      {
        try
        {
          using (var stream = myLayoutFilePath.OpenStream(mode, access, share))
            Logger.Catch(() => action(stream));
          return;
        }
        catch (Exception e)
        {
          Logger.LogExceptionSilently(e);
        }

        Thread.Sleep(delay);
        delay *= 2;
      }
      // Reached only after every attempt failed to open the file; the failure is logged rather
      // than thrown.
      Logger.LogExceptionSilently(
        new InvalidOperationException(string.Format("Could not open file {0} for {1}.", myLayoutFilePath.FullPath,
          access)));
    }

    public WindowState GetMainWindowState()
    {
      WindowState state = DefaultWindowState;
      // The state is stored as an int. If the loader never runs the lambda, the default state is
      // returned.
      myStateFile.Load(reader => state = (WindowState) reader.ReadInt32());
      return state;
    }

    public void SaveMainWindowState(WindowState state)
    {
      myStateFile.Save(writer => writer.Write((int) state));
    }

    public OwnedDialogPosition GetMainWindowPosition()
    {
      OwnedDialogPosition position = GetDefaultWindowPosition();
      // Reads four doubles in the order SaveMainWindowPosition writes them: x, y, width, height.
      // position is replaced only after all four have been read, so a short or missing file leaves
      // the default.
      myPositionFile.Load(reader =>
      {
        double x = reader.ReadDouble();
        double y = reader.ReadDouble();
        double width = reader.ReadDouble();
        double height = reader.ReadDouble();
        position = new OwnedDialogPosition(new PointRelativeToMainWindow() {Value = new Vector(x, y)},
          new Size(width, height));
      });
      return position;
    }

    public void SaveMainWindowPosition(OwnedDialogPosition position)
    {
      // The field order must match the reads in GetMainWindowPosition.
      myPositionFile.Save(writer =>
      {
        writer.Write(position.CenterLocation.Value.X);
        writer.Write(position.CenterLocation.Value.Y);
        writer.Write(position.Size.Width);
        writer.Write(position.Size.Height);
      });
    }

    /// <summary>
    /// Created in the constructor with the component's lifetime.
    /// </summary>
    public ISimpleSignal ApplyLayout { get; private set; }
  }
}
