/*
 * Declares that this zone requires the standalone tab well UI zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Standalone.TabWell
{
  [ZoneMarker]
  public class ZoneMarker
    : IRequire<IStandaloneTabWellUIZone>
  {
  }
}
