using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Viewfinder
{
  /// <summary>
  /// Undoable command to add a point measured with hidden point function.
  /// </summary>
  internal class CUndoableHiddenPointAdd : CUndoableCommand
  {
    private readonly CHiddenPointController _HiddenPointController;
    private readonly CMeasurementFile _MeasurementFile;
    private readonly CSensorPoint _SensorPoint;

    /// <summary>
    /// Creates a new instance of type CUndoableHiddenPointAdd.
    /// </summary>
    /// <param name="p_HiddenPointController">hidden point controller</param>
    /// <param name="p_MeasurementFile">measurement file</param>
    /// <param name="p_SensorPoint">sensor point</param>
    public CUndoableHiddenPointAdd(CHiddenPointController p_HiddenPointController,
      CMeasurementFile p_MeasurementFile,
      CSensorPoint p_SensorPoint): base(false)
    {
      _HiddenPointController = p_HiddenPointController;
      _MeasurementFile = p_MeasurementFile;
      _SensorPoint = p_SensorPoint;
    }

    /// <summary>
    /// Performs actions specified for the command.
    /// </summary>
    public override void Do()
    {
      _HiddenPointController.AddMeasuredPoint(_SensorPoint);
    }

    /// <summary>
    /// Undoes the actions specified for the command.
    /// </summary>
    public override void Undo()
    {
      _MeasurementFile.Undo();
      _HiddenPointController.NotifyStateChanged();
    }
  }
}
