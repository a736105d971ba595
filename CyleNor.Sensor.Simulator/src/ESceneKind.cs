namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Scenario of the Simulated sensor.
	/// </summary>
	public enum ESceneKind
	{
		/// <summary> Sensor is in front of a simple sphere. </summary>
		Sphere,

		/// <summary> Sensor is pointing at some mires. </summary>
		Room,

		/// <summary> Sensor is pointing at mires with a real image as background </summary>
		Room2,

		/// <summary> Sensor is pointing at mires with a stream of images from a file as background </summary>
		Room3,

		/// <summary> No target in optical axis. </summary>
		None
	}
}
