namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	/// processing state.
	/// base of all states waiting for a measuring response
	/// </summary>
	internal abstract class CStateMeasuring : CStateProcessing
	{
		#region implementation
		protected CStateMeasuring()
		{
		}
		#endregion
	}
}
