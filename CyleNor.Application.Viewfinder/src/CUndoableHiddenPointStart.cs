using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Viewfinder
{
  /// <summary>
  /// Undoable command to start a hidden point measurement.
  /// </summary>
  internal class CUndoableHiddenPointStart : CUndoableCommand
  {
    private readonly CHiddenPointController _HiddenPointController;
    private readonly CMeasurementFile _MeasurementFile;
    private readonly double _Offset;
    private readonly bool _Vertical;

    /// <summary>
    /// Creates a new instance of type CUndoableHiddenPointStart.
    /// </summary>
    /// <param name="p_HiddenPointController">hidden point controller</param>
    /// <param name="p_MeasurementFile">measurement file</param>
    public CUndoableHiddenPointStart(CHiddenPointController p_HiddenPointController,
      CMeasurementFile p_MeasurementFile)
      : this(p_HiddenPointController, p_MeasurementFile, 0, false)
    {
    }

    /// <summary>
    /// Creates a new instance of type CUndoableHiddenPointStart.
    /// </summary>
    /// <param name="p_HiddenPointController">hidden point controller</param>
    /// <param name="p_MeasurementFile">measurement file</param>
    /// <param name="p_Offset">offset (mm)</param>
    /// <param name="p_Vertical">vertical offset</param>
    public CUndoableHiddenPointStart(CHiddenPointController p_HiddenPointController,
      CMeasurementFile p_MeasurementFile,
      double p_Offset,
      bool p_Vertical): base(false)
    {
      _HiddenPointController = p_HiddenPointController;
      _MeasurementFile = p_MeasurementFile;
      _Offset = p_Offset;
      _Vertical = p_Vertical;
    }

    /// <summary>
    /// Performs actions specified for the command.
    /// </summary>
    public override void Do()
    {
      if ((_Offset > 0) || _Vertical)
        _HiddenPointController.Start(_MeasurementFile, _Offset, _Vertical);
      else
        _HiddenPointController.Start(_MeasurementFile);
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
