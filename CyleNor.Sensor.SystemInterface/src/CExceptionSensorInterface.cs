/*
 * Passes the fixed source string "CyleNor.Sensor.SystemInterface" and the caller's numeric ID to
 * the ExceptionError base.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Sensor.SystemInterface
{
    public class CExceptionSensorInterface : ExceptionError
    {
        public CExceptionSensorInterface (uint exceptionID)
            : base ("CyleNor.Sensor.SystemInterface", exceptionID)
        {
        }
    }
}
