/*
 * Takes tokens keyed by data identifier and returns an untyped result.
 */
using CyleNor.Sensor.HardwareInterface;
namespace CyleNor.Sensor.CommandInterface
{
    interface IResultBuilder
    {
        object GetResult();
        void Consolidate(EDataIdentifier p_Id, CToken p_Token);
    }
}
