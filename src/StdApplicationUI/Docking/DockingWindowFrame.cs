using System;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Extensions;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  /// <summary>
  /// Adapts a DockingWindow to WindowFrame by mapping its visibility, activation and close
  /// notification onto the frame.
  /// </summary>
  public class DockingWindowFrame : WindowFrame
  {
    public DockingWindowFrame([NotNull] Lifetime lifetime, [NotNull] IThreading threading, [NotNull] DockingWindow dockingWindow)
      : base(threading)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (threading == null) throw new ArgumentNullException("threading");
      if (dockingWindow == null) throw new ArgumentNullException("dockingWindow");

      // Require this window to be visible on the screen before taking the focus.
      SwitchToFrameRequested.Advise(lifetime, () => dockingWindow.Activate(false));

      IProperty<bool> isOpenProp = DependencyPropertyWrapper.Create<bool>(lifetime, dockingWindow, DockingWindow.IsOpenProperty, true);
      IProperty<bool> isSelectedProp = DependencyPropertyWrapper.Create<bool>(lifetime, dockingWindow, DockingWindow.IsSelectedProperty, true);
      // True only while the window is both open and selected. For example, an open tab hidden
      // behind another tab reports false.
      IProperty<bool> isVisibleOnScreenProp = isOpenProp.Compose(lifetime, isSelectedProp)
        .Select(lifetime, "IsVisibleOnScreen", pair => pair.First && pair.Second);

      // No replay: the current value is not pushed when the subscription starts. Later changes
      // pass through the reentrancy guard.
      isVisibleOnScreenProp.FlowIntoGuarded_NoReplay(lifetime, IsVisibleOnScreen, threading.ReentrancyGuard, null);

      // Note that we can't use dockingWindow.Closed event here: more than one lifetime can subscribe to it from
      // different windows, so as soon as the first lifetime unsubscribes, all the others will stop receiving events.
      EventHandler<DockingWindowEventArgs> onClosed = (sender, args) =>
      {
        // The handler is attached to the whole dock site, so it reacts only when this particular
        // window closes.
        if (dockingWindow.Equals(args.Window))
          threading.ReentrancyGuard.ExecuteOrQueue(
            "DockingWindowFrame.OnWindowClosed", () => Closed.Fire());
      };

      // Property.ForEachValue doesn't work properly here when DockingWindow closed inside FloatingWindow:
      // value is changed from non-nullable (eg. docksite) to null
      DependencyPropertyWrapper.Create<DockSite>(lifetime, dockingWindow, DockSite.DockSiteProperty, true).ForEachValue_NotNull(
        lifetime, (lt, docksite) =>
        {
          // The handler stays attached only while the window belongs to this dock site. When the
          // site changes, the old subscription is removed and a new one is added.
          lt.AddBracket(
            () => docksite.WindowClosed += onClosed,
            () => docksite.WindowClosed -= onClosed);
        });
    }
  }
}
