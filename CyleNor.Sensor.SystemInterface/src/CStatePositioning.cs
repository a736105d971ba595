/*
 * Abstract processing-state subtype adding no members; its protected constructor limits creation
 * to subclasses.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using CyleNor.Core.Tools;

    internal abstract class CStatePositioning : CStateProcessing
	{
		/// <summary>
		/// The constructor.
		/// </summary>
		protected CStatePositioning()
 		{
 		}
	}
}
