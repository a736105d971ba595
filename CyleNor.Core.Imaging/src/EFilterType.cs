/*
 * Three edge-detection filter choices, numbered 1 to 3; none has the value 0.
 */
namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Ausgewähltes Filter 
    /// </summary>
    public enum EFilterType
    {
        EDGE_DETECT_KIRSH			            = 1,
		EDGE_DETECT_PREWITT		                = 2,
		EDGE_DETECT_SOBEL		                = 3,
    }
}
