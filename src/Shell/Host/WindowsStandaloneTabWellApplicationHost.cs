/*
 * Builds the mixin list for the TabWell interactive GUI host. The list is the input's items
 * followed, in order, by the common Windows set, the simple interactive GUI set and the Actipro
 * set, whose single member is the Actipro license mixin.
 */
using JetBrains.Annotations;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.Shell.Host
{
  public static class WindowsStandaloneTabWellApplicationHost
  {

    public static class Sets
    {
      /// <summary>
      /// A static array, so every engine built here shares these same mixin instances.
      /// </summary>
      [NotNull]
      public static readonly IJetHostMixin[] GuiInteractiveActiProAddonSet = new IJetHostMixin[]
      {
        new ActiproControlsHostMixin(),
      };
    }

    [NotNull, Pure]
    public static JetHostItems.Engine OnWindowsInteractiveTabWellGuiEngine([NotNull] this JetHostItems.Empty input)
    {
      // The input is dereferenced for its Items, so null is rejected up front.
      if (input == null) throw new System.ArgumentNullException("input");

      return new JetHostItems.Engine(
        input.Items.
        Concat(WindowsApplicationHost.Sets.WindowsApplicationCommonSet).
        Concat(UI.SrcView.Application.Env.WindowsSimpleGuiApplicationHost.Sets.GuiInteractiveSimpleAddonSet).
        Concat(Sets.GuiInteractiveActiProAddonSet)
      );
    }
  }
}
