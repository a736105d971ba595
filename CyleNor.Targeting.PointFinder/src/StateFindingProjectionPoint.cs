/*
 * Empty base class grouping the projection-point search states; adds nothing to CStateProcessing.
 */
using CyleNor.Core.AsyncSubsystem;


namespace CyleNor.Targeting.PointFinder
{
    internal abstract class StateFindingProjectionPoint : CStateProcessing
    {
    }
}
