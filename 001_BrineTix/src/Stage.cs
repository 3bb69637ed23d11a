/*
 * Stages of calibration, including the failure and error outcomes.
 */
namespace BrineTix
{
  public enum Stage
  {
    Initializing,
    PositioningGuide,
    Calibration,
    ComputingCalibration,
    CalibrationFailed,
    Finished,
		Error,
  }
}
