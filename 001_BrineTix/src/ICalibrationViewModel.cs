/*
 * Contract for a disposable view model that raises property-change notifications and exposes the
 * current stage, continue and exit commands, error text, eye positions and dot position.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace BrineTix
{
  interface ICalibrationViewModel : INotifyPropertyChanged, IDisposable
  {
    Stage Stage { get; }
    ICommand ContinueCommand { get; }
    ICommand ExitCommand { get; }
    string ErrorMessage { get; }
    ObservableCollection<Point> EyePositions { get; }
    PositioningStatus PositioningStatus { get; }
    Point CalibrationDotPosition { get; }
    /// <summary>
    /// Lets the caller report that the dot animation has completed.
    /// </summary>
    void CalibrationDotAnimationCompleted();
  }
}
