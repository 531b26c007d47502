/*
 * Keeps the docking layout string in application-wide settings and exposes a signal for applying
 * it. Both accessors use one live settings binding made in the constructor to read and write
 * DockSiteLayoutSettings.Layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Settings;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
[ShellComponent]
public class ActiProLayoutSettingsManager : IActiProLayoutSettingsManager
{
  protected IContextBoundSettingsStoreLive SettingsStoreLive;

  public ActiProLayoutSettingsManager(Lifetime lifetime, ISettingsStore settingsStore)
  {
    SettingsStoreLive = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
    // Nothing in this class fires the signal, and it lives only as long as the lifetime passed in.
    ApplyLayout = new SimpleSignal(lifetime, "ApplyLayoutSignal");
  }

  public virtual string GetLayout()
  {
    return SettingsStoreLive.GetValue((DockSiteLayoutSettings x) => x.Layout);
  }

  public virtual void SaveLayout(string layout)
  {
    SettingsStoreLive.SetValue((DockSiteLayoutSettings x) => x.Layout, layout);
  }

  public ISimpleSignal ApplyLayout { get; private set; }
}
}
