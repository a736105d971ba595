namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Identifiers of all simulation actions.
	/// </summary>
	public enum ESimActionIdentifiers : uint
	{
		ExecuteCommand = 0
		, SendEvent
	}
}
