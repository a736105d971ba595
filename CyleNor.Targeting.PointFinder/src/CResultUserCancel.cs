namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// User cancelled PointFinder
	/// </summary>
	public class CResultUserCancel : object
	{
	}
}
