namespace CyleNor.Application.Viewfinder
{
	#region ---  local enumeration  ---

	/// <summary>
	/// Index of a tool in the viewfinder's tool array (CViewfinderController.GetAppTools); the order
	/// follows the tool images viewfinder0.png .. viewfinder8.png. Count is the size of the array.
	/// </summary>
	public enum EViewfinderTools
	{
		ZoomIn = 0,
		ZoomOut,
		Brightness,
		TargetPosition,
		OffsetPoint,
		SetReferencePoint,
		Snapshot,
		EdgeDetection,
		TurnSensor,
		ResetHorAngle,
		Count
	};

	/// <summary>
	/// Index of the button chosen in the offset point mode list (CPopupId.GList_OffsetPointMode).
	/// </summary>
	public enum EViewfinderMeasureKind
	{
		Ruler = 0,
		CustomRuler,
		VerticalRuler
	};
	#endregion ---  local enumeration  ---
}
