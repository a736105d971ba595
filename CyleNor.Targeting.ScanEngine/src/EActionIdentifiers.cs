namespace CyleNor.Targeting.ScanEngine
{
	/// <summary>Enumeration type for action identifiers.</summary>
	internal enum EActionIdentifiers
	{
		/// <summary>Position sensor action.</summary>
		PositionSensor = 0,

		/// <summary>Measure polar action.</summary>
		MeasurePolar = 1,

		/// <summary>SnapImage action.</summary>
		ImageSnap = 2

	}
}
