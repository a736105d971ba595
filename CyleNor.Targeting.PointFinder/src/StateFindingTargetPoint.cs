/*
 * Empty base class grouping the target-point search states; adds nothing to CStateProcessing.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Targeting.PointFinder
{
    internal abstract class StateFindingTargetPoint : CStateProcessing
    {
    }
}
