/*
 * Restores and saves the docking layout of each dock site that the docking manager exposes. When a
 * dock site appears, it tracks opened windows in an observable collection and then starts a layout
 * cycle. In each cycle, tool window classes marked open in the stored XML get frames, the XML is
 * loaded into the dock site, and saving is armed. Saves are triggered by window activation or by
 * changes to the bounds of visible window content, and requests are grouped over 500 ms before the
 * layout is written back. An ApplyLayout signal ends the running cycle and starts a new one.
 * Separately, newly registered tool windows that the stored layout does not mention get their size
 * and docking position from their descriptor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DataFlow;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Threading;
using JetBrains.UI.PopupLayout;
using JetBrains.Util;
using System.Xml;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  [ShellComponent]
  public class ActiProLayoutManager
  {
    /// <summary>
    /// Window activations and rectangle changes arriving within this interval are grouped into one
    /// save.
    /// </summary>
    private static readonly TimeSpan ourSaveLayoutInterval = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Replaced in every layout cycle; scheduleLayoutSaving reads this field at call time, so it
    /// fires the current cycle's event.
    /// </summary>
    private GroupingEvent mySaveLayoutEvent;
    /// <summary>
    /// Null until the first dock site appears, then replaced by a new collection for each dock
    /// site.
    /// </summary>
    private ICollectionEvents<DockingWindow> myOpenedWindows;
    private readonly Lifetime myLifetime;
    private readonly ILogger myLogger;
    private readonly IThreading myThreading;
    private readonly ILayoutSettingsManager myLayoutSettingsManager;
    private readonly IActiProDockingManager myDockingManager;
    private readonly IWindowsHookManager myHookManager;
    private readonly ToolWindowManager myToolWindowManager;
    private readonly DockSiteLayoutSerializer myDockSiteLayoutSerializer;

    public ActiProLayoutManager([NotNull] Lifetime lifetime, [NotNull] ILogger logger,
                                [NotNull] IThreading threading, [NotNull] ILayoutSettingsManager layoutSettingsManager,
                                [NotNull] IActiProDockingManager dockingManager, [NotNull] IWindowsHookManager hookManager, [NotNull] ToolWindowManager toolWindowManager)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (logger == null) throw new ArgumentNullException("logger");
      if (threading == null) throw new ArgumentNullException("threading");
      if (layoutSettingsManager == null) throw new ArgumentNullException("layoutSettingsManager");
      if (dockingManager == null) throw new ArgumentNullException("dockingManager");
      if (hookManager == null) throw new ArgumentNullException("hookManager");
      if (toolWindowManager == null) throw new ArgumentNullException("toolWindowManager");

      myLifetime = lifetime;
      myLogger = logger;
      myThreading = threading;
      myLayoutSettingsManager = layoutSettingsManager;
      myDockingManager = dockingManager;
      myHookManager = hookManager;
      myToolWindowManager = toolWindowManager;

      // Tool windows are restored only into windows that already exist, which is why doApplyLayout
      // ensures their frames before LoadFromString. Documents may instead be taken from cache or
      // built from view models.
      myDockSiteLayoutSerializer = new DockSiteLayoutSerializer
        {
          SerializationBehavior = DockSiteSerializationBehavior.UseViewModels,
          ToolWindowDeserializationBehavior = DockingWindowDeserializationBehavior.WindowsOnly,
          DocumentWindowDeserializationBehavior = DockingWindowDeserializationBehavior.UseCacheOrCreateFromViewModels
        };

      Init_DockSiteApplyLayout();
      Init_ToolWindowInitialLayout();
    }

    [NotNull]
    public IList<DockingWindow> GetOpenedWindows()
    {
      // Returns a snapshot copy, so callers can iterate while windows open or close; before any
      // dock site exists this is an empty list.
      return myOpenedWindows == null ? EmptyList<DockingWindow>.InstanceList : myOpenedWindows.ToList();
    }

    public bool HasOpenedWindows()
    {
      // False before any dock site has been created.
      return myOpenedWindows != null && myOpenedWindows.Count > 0;
    }

    private void Init_DockSiteApplyLayout()
    {
      // Runs one layout cycle, bound to lifeLayout. Saving is armed even when there is no stored
      // layout, so the first change creates one.
      Action<Lifetime, DockSite> doApplyLayout = (lifeLayout, docksite) =>
        {
          var layout = myLayoutSettingsManager.GetLayout();
          if (layout.IsNullOrEmpty())
          {
            myLogger.Verbose("Layout is empty, apply layout skipped.");
          }
          else
          {
            myLogger.Verbose("Apply Layout.");
            // Ensure that tool windows that should be opened during the deserialization, do exist already. In other
            // way they are not initialised during deserialization.
            ForEachOpenedToolWindowClassInLayout(layout, toolWindowClass =>
              {
                myLogger.Verbose("Ensure frame for tool window class {0}. Instances={1}", toolWindowClass.Descriptor,
                                 toolWindowClass.Instances.Length);
                toolWindowClass.EnsureFrame();
              });
            // Load failures are caught and logged, so the save setup below still runs after
            // malformed XML.
            myLogger.Catch(() => myDockSiteLayoutSerializer.LoadFromString(layout, docksite));
          }

          // Process layout saving.
          Init_DockSiteSaveLayout(lifeLayout, docksite);
        };
      myDockingManager.DockSite.ForEachValue_NotNull(myLifetime, (lifeDocksite, docksite) =>
        {
          myLogger.Verbose("DockSite created, init layout load/save.");

          // Bound to the dock site's lifetime. SuppressItemErrors is set so that an error in one
          // item handler does not stop the others.
          myOpenedWindows = new CollectionEvents<DockingWindow>(lifeDocksite, "OpenedDockingWindows") { SuppressItemErrors = true };
          EventHandler<DockingWindowEventArgs> onWindowOpened = (sender, args) =>
            myLogger.Catch(() => myOpenedWindows.Add(args.Window));
          EventHandler<DockingWindowEventArgs> onWindowClosed = (sender, args) =>
            myLogger.Catch(() => myOpenedWindows.Remove(args.Window));
          // The handlers are attached now and detached when this dock site's lifetime ends, so an
          // old dock site cannot feed a newer collection.
          lifeDocksite.AddBracket(() => docksite.WindowOpened +=  onWindowOpened, () => docksite.WindowOpened -= onWindowOpened);
          lifeDocksite.AddBracket(() => docksite.WindowClosed += onWindowClosed, () => docksite.WindowClosed -= onWindowClosed);
          myOpenedWindows.LogChanges(lifeDocksite, myLogger);

          // Start applying of initial layout.
          SequentialLifetimes layoutLifetimes = new SequentialLifetimes(lifeDocksite);
          // Starts the first cycle. Each later Next ends the previous cycle's lifetime, which
          // removes the save triggers and rectangle trackers bound to it.
          layoutLifetimes.Next(lt => doApplyLayout(lt, docksite));

          // A layout change requested through the settings manager reloads the stored layout into
          // the same dock site.
          myLayoutSettingsManager.ApplyLayout.Advise(lifeDocksite, delegate
            {
              // We need to close/open tool windows that were modified, so closed previous layout and start new cycle.
              layoutLifetimes.Next(lt => doApplyLayout(lt, docksite));
            });
        });
    }

    /// <summary>
    /// Called at the end of each cycle with that cycle's lifetime. Every subscription made here
    /// dies with the cycle, so save triggers never pile up across reloads.
    /// </summary>
    private void Init_DockSiteSaveLayout(Lifetime lifetime, DockSite docksite)
    {
      myLogger.Verbose("Init layout saving.");

      // Configure and init generating event for grouping layout saving requests.
      Action saveLayout = () => myLogger.Catch(() =>
        {
          var layout = myDockSiteLayoutSerializer.SaveToString(docksite);
          // An empty serialization is never written, so the stored layout is kept rather than
          // overwritten with nothing.
          if (layout.IsNullOrEmpty())
          {
            myLogger.Verbose("Layout is empty, save layout skipped.");
            return;
          }
          myLogger.Verbose("Save layout.");
            myLayoutSettingsManager.SaveLayout(layout);
        });
      mySaveLayoutEvent = myThreading.CreateGroupingEvent(lifetime, "SaveLayoutEvent", ourSaveLayoutInterval,
                                                          saveLayout);

      // Save layout on any layout changes.
      Action scheduleLayoutSaving = () =>
        {
          myLogger.Verbose("Schedule layout saving.");
          mySaveLayoutEvent.FireIncoming();
        };
      EventHandler<DockingWindowEventArgs> onWindowActivated = (sender, args) => scheduleLayoutSaving();
      lifetime.AddBracket(() => docksite.WindowActivated += onWindowActivated, () => docksite.WindowActivated -= onWindowActivated);
      // Runs for windows already in the collection and for those added later. Each window's
      // lifetime lt ends when it is removed or when the cycle ends, which drops its rectangle
      // tracking.
      myOpenedWindows.ForEachItem(lifetime, (lt, window) =>
        {
          // Content that is not a UIElement gets no rectangle tracking; for such windows only
          // activation schedules a save.
          var element = window.Content as UIElement;
          if (element != null)
          {
            var anchoringRect = new AvalonAnchoringRect(lt, element, myHookManager);
            anchoringRect.Rectangle.Change.Advise_NoAcknowledgement(lt, args =>
              {
                myLogger.Verbose("Anchoring rect changed {0} (Visible={1}), Rect={2}", window, element.IsVisible, args.New);
                // Ignore anchor changes that were done for not visible objects, because they are caused when for example
                // parent window changed visibility.
                if (element.IsVisible)
                {
                  scheduleLayoutSaving();
                }
              });
          }
        });
    }

    private void Init_ToolWindowInitialLayout()
    {
      // Gives a freshly registered tool window its descriptor's size and docking. The descriptor
      // is found by matching the window's Tag string against descriptor string ids.
      EventHandler<DockingWindowEventArgs> onWindowRegistered = (sender, args) => myLogger.Catch(() =>
        {
          var toolWindow = args.Window as ToolWindow;
          if (null == toolWindow) return;
          var descriptorStringId = toolWindow.Tag as string;
          var descriptor = myToolWindowManager.Classes.Classes.Select(twc => twc.Descriptor).
            FirstOrDefault(d => d.Id.StringId == descriptorStringId);
          // Unknown windows, whose Tag matches no descriptor, keep whatever placement the docking
          // library gives them.
          if (null == descriptor) return;
          // Do not set intial layout if someone provided it in the layout settings.
          var layout = myLayoutSettingsManager.GetLayout();
          // Any ToolWindow element with the same Name counts as provided, whether or not it is
          // marked open. An empty or unparsable layout yields no elements, so the descriptor is
          // applied.
          if (GetDockSiteLayoutSettingsXmlElements(layout).Any(elem => elem.GetAttribute("Name") == toolWindow.Name))
            return;
          
          // Both sizes must exceed 1. For example, 300 by 1 skips sizing, but the docking below
          // still runs.
          if (descriptor.InitialWidth > 1 && descriptor.InitialHeight > 1)
            // Temp workaround for IJ-155: Don't set size if it is way too small
            DockSite.SetControlSize(toolWindow, new System.Windows.Size(descriptor.InitialWidth, descriptor.InitialHeight));

          // Default leaves placement to the docking library. Floating and DocumentGroup are
          // handled directly, and every other value docks against an edge of the dock site.
          switch (descriptor.InitialDocking)
          {
            case ToolWindowInitialDocking.Floating:
              toolWindow.Float();
              break;
            case ToolWindowInitialDocking.DocumentGroup:
              // Dock as a new tab with the other documents.
              toolWindow.Dock(toolWindow.DockSite.Workspace, Direction.Content);
              break;
            case ToolWindowInitialDocking.Default:
              break;
            default:
              // Maps each edge value to its direction, for example DockedBottom to Direction.Down.
              // Any value not listed falls back to Direction.Up.
              var dir = descriptor.InitialDocking == ToolWindowInitialDocking.DockedTop ? Direction.Up :
                        descriptor.InitialDocking == ToolWindowInitialDocking.DockedBottom ? Direction.Down :
                        descriptor.InitialDocking == ToolWindowInitialDocking.DockedRight
                          ? Direction.Right
                          : descriptor.InitialDocking == ToolWindowInitialDocking.DockedLeft
                            ? Direction.Left
                            : Direction.Up;
              toolWindow.Dock(toolWindow.DockSite, dir);
              break;
          }
        });
      // Re-attached for each new dock site and detached when that dock site's lifetime ends.
      myDockingManager.DockSite.ForEachValue_NotNull(myLifetime, (lt, docksite) => lt.AddBracket(
        () => docksite.WindowRegistered += onWindowRegistered, () => docksite.WindowRegistered -= onWindowRegistered));
    }

    /// <summary>
    /// Picks ToolWindow elements whose IsOpen attribute reads as true. Each is matched to the first
    /// tool window class whose mangled descriptor id equals the element's Name, and names with no
    /// matching class are skipped.
    /// </summary>
    private void ForEachOpenedToolWindowClassInLayout(string layout,
      Action<ToolWindowClass> action)
    {
      // Ensure that these tool windows exist and process them, so serializer can configure them from the xml.
      GetDockSiteLayoutSettingsXmlElements(layout).Where(
        elem => EnumEx.ToBool(elem.GetAttribute("IsOpen")) == true).
        ForEach(elem =>
          {
            var toolWindowName = elem.GetAttribute("Name");
            var toolWindowClass = myToolWindowManager.Classes.Classes.FirstOrDefault(
              twc => ActiProDockingManager.MangleToolWindowDescriptorStringId(twc.Descriptor.Id) == toolWindowName);
            if (null != toolWindowClass)
              action(toolWindowClass);
          });
    }

    /// <summary>
    /// Returns the ToolWindow elements of a stored layout. A null or empty layout, XML that fails
    /// to parse (logged silently) or a missing node list gives an empty sequence.
    /// </summary>
    private IEnumerable<XmlElement> GetDockSiteLayoutSettingsXmlElements(string layout)
    {
      if (!layout.IsNullOrEmpty())
      {
        // Parse out tool windows that were active in the last saved layout.
        try
        {
          var doc = new XmlDocument();
          // With no resolver, external DTDs and entities referenced by the stored XML are not
          // fetched during parsing.
          doc.XmlResolver = null;
          doc.LoadXml(layout);
          // Matches only ToolWindow elements directly under DockSiteLayout/ToolWindows at the
          // document root.
          var nodeList = doc.SelectNodes("/DockSiteLayout/ToolWindows/ToolWindow");
          if (null != nodeList)
            return nodeList.OfType<XmlElement>();
        }
        catch (Exception ex)
        {
          myLogger.LogExceptionSilently(ex);
        }
      }
      return EmptyArray<XmlElement>.Instance;
    }
  }
}
