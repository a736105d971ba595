using CyleNor.Application.Common;
using CyleNor.Core.ExceptionManagement;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using Xunit;
using AppID = CyleNor.Application.Common.ID;

namespace CyleNor.Tests
{
    /// <summary>
    /// The base the measuring applications rest on (033): the special controllers (stationing,
    /// reference height, toolkit tools...) that take over a measurement, and the application error table.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ApplicationCommonTests : CTestEnvironment
    {
        public ApplicationCommonTests() : base(ETestSetup.None)
        {
        }

        private class CFakeSpecialController : ISpecialController
        {
            public string Name { get; set; }
            public bool IsReady { get { return true; } }
            public bool IsStarted { get { return true; } }
            public bool IsWaitingForMeasurement { get; set; }
            public bool IsWaitingForDelayedCommand { get; set; }
            public bool IsAbortable { get; set; }
            public bool IsMeasurementEditingAllowed { get; set; }
            public int Aborted;

            public void Start() { }
            public void Abort() { Aborted++; }
            public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor) { return true; }
            public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor) { return true; }
            public bool ProcessDelayedCommand(object p_Parameter) { return true; }
            public void HandleConnectionLost() { }
        }

        [Fact]
        public void MeasurementGoesToTheWaitingControllerAndAbortAllStopsOnlyAbortableOnes()
        {
            CSpecialControllerManager manager = new CSpecialControllerManager();
            CFakeSpecialController stationCheck = new CFakeSpecialController { Name = "STATIONCHECK", IsMeasurementEditingAllowed = true };
            CFakeSpecialController referenceHeight = new CFakeSpecialController { Name = "REFERENCEHEIGHT", IsMeasurementEditingAllowed = true };
            manager.AddController(stationCheck);
            manager.AddController(referenceHeight);

            // nobody waits: the measurement stays with the application
            Assert.False(manager.IsWaitingForMeasurement);
            Assert.Null(manager.GetControllerWaitingForMeasurement());
            Assert.True(manager.IsMeasurementEditable);

            // the reference height waits for a measurement and forbids editing meanwhile
            referenceHeight.IsWaitingForMeasurement = true;
            referenceHeight.IsMeasurementEditingAllowed = false;
            Assert.Same(referenceHeight, manager.GetControllerWaitingForMeasurement());
            Assert.Same(stationCheck, manager.GetController("STATIONCHECK"));
            Assert.Null(manager.GetController("SECURESTATION"));
            Assert.False(manager.IsMeasurementEditable);

            // only the abortable station check is aborted
            stationCheck.IsAbortable = true;
            manager.AbortAll();
            Assert.Equal(1, stationCheck.Aborted);
            Assert.Equal(0, referenceHeight.Aborted);

            manager.RemoveController(referenceHeight);
            Assert.Null(manager.GetControllerWaitingForMeasurement());
        }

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

        [Fact]
        public void ApplicationErrorsAreNumberedFromTheApplicationPackageAndFoundByUnitId()
        {
            Assert.Equal((uint)EPackages.Application, AppID.IdeUnexpected);
            Assert.Equal((uint)EPackages.Application + 16, AppID.IdeNotImplemented);
            Assert.Equal(EPackages.Application, CyleNor.Application.Common.CInternalErrorMessageTable.Instance.GetPackageId());

            CExceptionManager.Instance.RegisterTable(CyleNor.Application.Common.CInternalErrorMessageTable.Instance);
            Assert.Equal("Not implemented", CExceptionManager.Instance.GetErrorText(AppID.Id, AppID.IdeNotImplemented));
            Assert.Equal("Sensor command failed", CExceptionManager.Instance.GetErrorText(AppID.Id, AppID.IdeSensorCommandFailed));

            CExceptionNotImplemented exc = new CExceptionNotImplemented(AppID.Id, AppID.IdeNotImplemented, "Zoom");
            Assert.Equal("Not implemented", exc.GetInternalInfo());
            Assert.Equal("CyleNor.Application.Common.11016", exc.ToString());
        }
    }
}
