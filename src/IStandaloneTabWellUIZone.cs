using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Standalone.TabWell
{
  /// <summary>
  /// The standalone tab well UI zone: ZoneMarker requires it, and the launcher descriptions name it.
  /// </summary>
  public interface IStandaloneTabWellUIZone : IZone
  {
  }
}
