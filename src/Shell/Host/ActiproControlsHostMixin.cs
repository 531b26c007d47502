/*
 * A host mixin that runs at the first host-mixin init level and calls the Actipro activator's
 * Advertise. Exceptions from that call are caught and logged through the activator type's logger.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.DataFlow;
using JetBrains.Platform.ActiproActivator;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.Shell.Host
{
  public class ActiproControlsHostMixin : IInitAppHostMixin
  {
    private static void AdvertiseLicense()
    {
      Logger.GetLogger(typeof(ActiproActivator)).CatchAsAlgorithmError(ActiproActivator.Advertise);
    }

    void IInitAppHostMixin.InitHost(Lifetime lifetime)
    {
      AdvertiseLicense();
    }

    HostInitLevels IInitAppHostMixin.Priority
    {
      // Requests the FirstHostMixin level, so this runs during the first host-mixin stage.
      get { return HostInitLevels.FirstHostMixin; }
    }

  }
}
