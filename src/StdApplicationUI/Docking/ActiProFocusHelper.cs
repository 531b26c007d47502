/*
 * A process-wide WinForms message filter. On any mouse button press over a WinForms control that
 * sits inside WPF content, it hit-tests the WPF tree at the control's centre and walks up to the
 * nearest docking window container, which it asks to focus its selected window. The filter is
 * registered for the component's lifetime and passes every message on.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using JetBrains.UI.Interop;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  [ShellComponent]
  public class ActiProFocusHelper : IMessageFilter
  {
    public ActiProFocusHelper(Lifetime lifetime)
    {
      lifetime.AddBracket(
        () => System.Windows.Forms.Application.AddMessageFilter(this),
        () => System.Windows.Forms.Application.RemoveMessageFilter(this));
    }

    public bool PreFilterMessage(ref Message m)
    {
      switch (unchecked((WindowsMessages)m.Msg))
      {
        case WindowsMessages.WM_LBUTTONDOWN:
        case WindowsMessages.WM_RBUTTONDOWN:
        case WindowsMessages.WM_MBUTTONDOWN:
        case WindowsMessages.WM_XBUTTONDOWN:
          Control winforms = Control.FromHandle(m.HWnd);

          if (winforms != null)
          {
            var uiElement = GetRootUiElement(m.HWnd);

            if (uiElement != null)
            {
              // The probe point is the centre of the control's window rectangle in screen pixels,
              // converted to 96-DPI WPF units. A click anywhere in the control therefore probes
              // its centre.
              var screenCenter = JetBrains.Util.Rects.GetCenter(JetBrains.Interop.WinApi.User32Dll.Helpers.GetWindowRect(winforms.Handle));
              var centerPoint = JetBrains.Application.UI.CrossFramework.SizeAndLength.ToAvalonPoint96(screenCenter);
              System.Windows.Point? pos = JetBrains.UI.Extensions.AvalonEx.TryPointFromScreen(uiElement, centerPoint);
              // Nothing is done when the screen point cannot be mapped into the root element's
              // coordinates.
              if (pos.HasValue)
              {
                object obj = uiElement.InputHitTest(pos.Value);

                // The loop starts from the parent of the hit element, so the hit element itself is
                // never tested as a container. It ends when a parent is missing or is not a
                // UIElement.
                while (obj is UIElement)
                {
                  obj = VisualTreeHelper.GetParent((DependencyObject)obj) as UIElement;
                  var container = obj as DockingWindowContainer;

                  if (container != null)
                  {
                    container.FocusSelectedWindow();
                    break;
                  }
                }
              }
            }
          }
          break;
      }

      // Returning false lets each message continue to its normal handlers.
      return false;
    }

    /// <summary>
    /// Climbs child windows from hwnd until one belongs to an HwndSource and returns that source's
    /// root visual. It returns null at a zero handle or at a top-level window that is not
    /// WPF-hosted.
    /// </summary>
    private static UIElement GetRootUiElement(IntPtr hwnd)
    {
      while (hwnd != IntPtr.Zero)
      {
        var src = HwndSource.FromHwnd(hwnd);
        if (src != null)
          return src.RootVisual as UIElement;

        var style = JetBrains.UI.Interop.Helpers.GetWindowStyle(hwnd);
        if ((style & WindowStyles.WS_CHILD) == 0)
          break;

        hwnd = JetBrains.Interop.WinApi.User32Dll.Helpers.GetParent(hwnd);
      }

      return null;
    }
  }
}
