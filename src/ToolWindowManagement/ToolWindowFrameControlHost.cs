using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Switching;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.ToolWindowManagement
{
  /// <summary>
  /// Host for a content control, for a tool window. Ensures that sensible things happen when focus enters the host. In
  /// particular, we want to avoid focus being moved to this container element - it doesn't appear focused, and thinking
  /// the focus is in the tool window confuses things (e.g. dumping keypresses in the editor).
  /// </summary>
  public class ToolWindowFrameControlHost : PixelSnapper
  {
    /// <summary>
    /// The tool window whose dock site supplies the switcher. It is fixed for the life of this
    /// host.
    /// </summary>
    private readonly DockingWindow myToolWindow;
    /// <summary>
    /// Once set, the host stops calling the private IsActivationKey and always compares key
    /// gestures instead.
    /// </summary>
    private bool mySwitcherIsActivationKeyReflectionFailed;
    /// <summary>
    /// Once set, the Shift+Alt+Tab workaround in OnPreviewKeyDown is skipped for the rest of this
    /// host's life.
    /// </summary>
    private bool mySwitcherOpenReflectionFailed;
    /// <summary>
    /// This is held weakly so the host does not keep an element alive after it leaves the tree.
    /// </summary>
    private WeakReference myLastFocusedElement;

    static ToolWindowFrameControlHost()
    {
      var t = typeof(ToolWindowFrameControlHost);

      // The host must be focusable for OnGotKeyboardFocus to see focus landing on it. Contained
      // navigation keeps Tab, arrow keys and Ctrl+Tab cycling inside the pane instead of leaving
      // it.
      FocusableProperty.OverrideMetadata(t, new UIPropertyMetadata(true));
      KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(t,
                                                                        new FrameworkPropertyMetadata(KeyboardNavigationMode.Contained));
      KeyboardNavigation.TabNavigationProperty.OverrideMetadata(t,
                                                                new FrameworkPropertyMetadata(KeyboardNavigationMode.Contained));
      KeyboardNavigation.ControlTabNavigationProperty.OverrideMetadata(t,
                                                                       new FrameworkPropertyMetadata(KeyboardNavigationMode.Contained));
    }

    public ToolWindowFrameControlHost([NotNull] DockingWindow toolWindow)
    {
      if (toolWindow == null) throw new ArgumentNullException("toolWindow");

      myToolWindow = toolWindow;
      Cursor = Cursors.Arrow;
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnGotKeyboardFocus(e);
      // Marking the event handled stops ancestors from also reacting to focus entering the pane.
      e.Handled = true;

      var newFocus = e.NewFocus;

      if (ReferenceEquals(e.NewFocus, this))
      {
        // We don't actually want to focus the border. Find the last element that was focused and restore the focus to
        // that
        RestoreFocus();
      }
      else if (newFocus != null && !(newFocus is MenuItem) && !(newFocus is Menu))
      {
        // Menus are not remembered, so focus is restored to content rather than to a menu that has
        // since closed.
        myLastFocusedElement = new WeakReference(newFocus);
      }
    }

    private void RestoreFocus()
    {
      if (Child == null) return;

      var lastFocused = myLastFocusedElement == null ? null : myLastFocusedElement.Target as IInputElement;
      if (lastFocused != null)
      {
        lastFocused.Focus();
        // Focus() can fail or land back on the host. Return only if focus really ended up on an
        // element inside the pane; otherwise fall through to moving focus to the first element.
        if (IsKeyboardFocusWithin && !ReferenceEquals(Keyboard.FocusedElement, this)) return;
      }

      // If we don't have a last focused element, or it couldn't be focused, then just focus the control
      // Note that this doesn't always set the focus to first element that can receive it. If there's a scrollbar, for
      // example, it will go to that (because FrameworkElements implement IInputElement)
      Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }


    protected override void OnPreviewKeyDown(KeyEventArgs args)
    {
      // Account for issues with sending Shift+Alt+Tab to the switcher after the host has just been activated after
      // a previous Shift+Alt+Tab. In those cases, we only get the Alt key, and we think we're being asked to switch to
      // last used document, not last used tool. I think this bug is in ActiPro's Switcher
      if (Keyboard.FocusedElement == null && !mySwitcherOpenReflectionFailed)
      {
        // This path runs only when nothing has keyboard focus, which is the state seen just after
        // the host was activated.
        DockSite dockSite = myToolWindow.DockSite;
        var switcher = dockSite != null ? dockSite.Switcher : null;
        if (switcher != null && !switcher.IsOpen && IsSwitcherKey(switcher, args))
          // Note that we're reflecting PrivateInternal until we can get ActiPro to open it
        {
          // This is a non-public member. If it is missing or throws, the flag turns the workaround
          // off so the failure is logged only once.
          var method = switcher.GetType().GetMethod("ProcessKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
          if (method == null)
          {
            Logger.LogError("Failed to find Switcher.ProcessKeyDown method.");
            mySwitcherOpenReflectionFailed = true;
          }
          else
          {
            try
            {
              method.Invoke(switcher, new object[] {dockSite, args});
            }
            catch (Exception ex)
            {
              Logger.LogException("Switcher.ProcessKeyDown invocation failed.", ex);
              mySwitcherOpenReflectionFailed = true;
            }
          }
        }
      }

      if (!args.Handled)
        base.OnPreviewKeyDown(args);
    }

    // Account for issues with Ctrl+Alt+Tab to tool window on Windows 7 after selecting a document from switcher,
    // or selecting a tool window from next-to-last switcher used document
    protected override void OnPreviewKeyUp(KeyEventArgs args)
    {
      var dockSite = myToolWindow.DockSite;
      var switcher = dockSite != null ? dockSite.Switcher : null;
      // The switcher closes once both Alt and Ctrl are released, even if it did not close itself.
      if (switcher != null && switcher.IsOpen && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == 0)
        switcher.Close();
    }


    private bool IsSwitcherKey(Switcher switcher, KeyEventArgs args)
    {
      if (!mySwitcherIsActivationKeyReflectionFailed)
      {
        var method = switcher.GetType().GetMethod("IsActivationKey", BindingFlags.Instance | BindingFlags.NonPublic);
        if (method == null)
        {
          Logger.LogError("Failed to find Switcher.IsActivationKey method.");
          mySwitcherIsActivationKeyReflectionFailed = true;
        }
        else
        {
          try
          {
            // If the call throws, the flag switches to the gesture comparison below for all later
            // keys.
            return (bool) method.Invoke(switcher, new object[] {args});
          }
          catch (Exception ex)
          {
            Logger.LogException("Switcher.IsActivationKey invocation failed.", ex);
            mySwitcherIsActivationKeyReflectionFailed = true;
          }
        }
      }

      ModifierKeys modifiers = Keyboard.Modifiers;
      // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
      Key key = args.Key == Key.System ? args.SystemKey : args.Key;

      // Account for reversed tab matching ReSharper's keys
      if ((switcher.SelectNextDocumentKeyGesture != null && switcher.SelectNextDocumentKeyGesture.Key == key &&
           switcher.SelectNextDocumentKeyGesture.Modifiers == modifiers) ||
          (switcher.SelectNextToolWindowKeyGesture != null && switcher.SelectNextToolWindowKeyGesture.Key == key &&
           switcher.SelectNextToolWindowKeyGesture.Modifiers == modifiers) ||
          (switcher.SelectPreviousDocumentKeyGesture != null && switcher.SelectPreviousDocumentKeyGesture.Key == key &&
           switcher.SelectPreviousDocumentKeyGesture.Modifiers == modifiers) ||
          (switcher.SelectPreviousToolWindowKeyGesture != null && switcher.SelectPreviousToolWindowKeyGesture.Key == key &&
           switcher.SelectPreviousToolWindowKeyGesture.Modifiers == modifiers))
        return true;

      return false;
    }
  }
}
