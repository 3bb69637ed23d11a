/*
 * Distance results: too close, too far or not detected, or acceptable.
 */
namespace BrineTix
{
  public enum PositioningStatus
  {
    TooClose,
    TooFarOrNotDetected,
    PositionOk,
  }
}
