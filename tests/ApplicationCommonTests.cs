using CyleNor.Application.Common;
using CyleNor.Sensor.HardwareInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The sensor commands the measuring applications share (CyleNor.Application.Common): the axis and direction of a
    /// step move.
    /// </summary>
    public class ApplicationCommonTests
    {
        [Fact]
        public void DownTurnsTheVerticalAxisAndAllBothAxes()
        {
            // right, left and up in both faces: see the VIEWFINDER's step moves
            EPositionAxis axis;
            EPositionDirection direction;
            CCommonSensorCommands.ConvertMovementDirection(ESensorMovementDirection.Down, EPositionFace.One, out axis, out direction);
            Assert.Equal(EPositionAxis.Vertical, axis);
            Assert.Equal(EPositionDirection.Positive, direction);

            CCommonSensorCommands.ConvertMovementDirection(ESensorMovementDirection.All, EPositionFace.One, out axis, out direction);
            Assert.Equal(EPositionAxis.Both, axis);
        }
    }
}
