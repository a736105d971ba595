using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Viewfinder
{
  /// <summary>
  /// Undoable command to add a measurement.
  /// </summary>
  internal class CUndoableMeasurementAdd : CUndoableCommand
  {
    private readonly CMeasurementFile _MeasurementFile;
    private readonly CMeasurement _Measurement;

    /// <summary>
    /// Creates a new instance of type CUndoableMeasurementAdd.
    /// </summary>
    /// <param name="p_MeasurementFile">measurement file</param>
    /// <param name="p_Measurement">measurement</param>
    public CUndoableMeasurementAdd(CMeasurementFile p_MeasurementFile,
      CMeasurement p_Measurement): base(false)
    {
      _MeasurementFile = p_MeasurementFile;
      _Measurement = p_Measurement;
    }

    /// <summary>
    /// Performs actions specified for the command.
    /// </summary>
    public override void Do()
    {
      _MeasurementFile.AddMeasurement(_Measurement);
    }

    /// <summary>
    /// Undoes the actions specified for the command.
    /// </summary>
    public override void Undo()
    {
      _MeasurementFile.Undo();
    }
  }
}
