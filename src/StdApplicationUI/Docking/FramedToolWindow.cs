/*
 * Tool window wrapper that adds nothing to the base; unlike the document wrapper, it is not bound
 * to its frame's lifetime, only to the parent's.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public class FramedToolWindow : FramedWindowBase
  {
    public FramedToolWindow(
      Lifetime parentLifetime, 
      [NotNull] ToolWindow toolWindow, 
      [NotNull] WindowFrame frame)
      : base(parentLifetime, toolWindow, frame)
    {
    }
  }
}
