/*
 * Contract for objects exposing their position as a CModelPoint.
 */
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
    public interface IPoint
    {
        CModelPoint ModelPoint { get; }
    }
}
