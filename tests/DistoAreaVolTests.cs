using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyleNor.Application.AreaVol;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The DISTO and AREAVOL applications (CyleNor.Application.Disto, CyleNor.Application.AreaVol) driven through
    /// their controllers as the main controller and the view drive them: measurements come in as DIST responses of
    /// the sensor, the tools are pressed, and a fake user answers the popups the controllers send through the
    /// dispatcher. Sensor frame: East, North, Height from the sensor; the sensor stands at the origin.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class DistoAreaVolTests : CTestEnvironment
    {
        // named as the project folder names the files it opens
        private readonly CMeasurementFile _File = new CMeasurementFile("DISTO") { Name = "M0001" };
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();
        private CDistoController _Controller;

        public DistoAreaVolTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.FakeUser | ETestSetup.InBin)
        {
            User.ConfirmDefault = EResultConfirm.eOk;
        }

        public override void Dispose()
        {
            if (_Controller != null)
            {
                _Controller.ExitInstance();
            }
            base.Dispose();
        }

        /// <summary>Sets the controller up as the main controller does when it loads the application.</summary>
        private T Load<T>(T p_Controller) where T : CDistoController
        {
            _Controller = p_Controller;
            return TestSupport.Load(p_Controller, new CFakeSensor().Sensor, _SpecialControllers, _File);
        }

        private double Result(string p_ResultId)
        {
            return _Controller.Results.Single(r => r.ResultID == p_ResultId).Value;
        }

        private CLine LineBetween(CPoint p_Start, CPoint p_End)
        {
            return _File.Measurements.GetLine(p_Start, p_End, true);
        }

        // ---------------------------------------------------------------- DISTO

        [Fact]
        public void DistoMeasuredPointsGiveDistancesHeightAndTheAngleAtTheCorner()
        {
            Load(new CDistoController());

            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(3, 3, 0));
            _Controller.ProcessDistResponse(Shot(3, 0, 1));

            // each point is joined to the one before; the last line is active
            Assert.Equal(3, Alive<CPoint>(_File).Count);
            Assert.Equal(2, Alive<CLine>(_File).Count);
            Assert.IsType<CLine>(_Controller.ActiveMeasurement);
            Assert.Equal(Math.Sqrt(10.0), Result("DISTSLOPE"), 6);
            Assert.Equal(3.0, Result("DISTHOR"), 6);
            Assert.Equal(1.0, Math.Abs(Result("DISTVERT")), 6);
            // the two lines meet at a right angle in the ground view
            Assert.Equal(Math.PI / 2, Math.Min(Result("ANGLELEFT"), Result("ANGLERIGHT")), 6);
            Assert.Equal(2 * Math.PI, Result("ANGLELEFT") + Result("ANGLERIGHT"), 6);
            // the plot box's sketch spans the points also where the file has no sensor location
            _Controller.Projection = CTransformationToGroundView.Default;
            CDimension2D sketch = _Controller.GetSketchDimension(_Controller.GetProjectedMeasurements(), _Controller.Projection, null, false, true);
            Assert.Equal(3.0, sketch.Width, 6);
        }

        [Fact]
        public void DistoSequenceAddsAndSubtractsLinesAndClearRemovesIt()
        {
            Load(new CDistoController());
            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(4, 3, 0));   // 4 m
            _Controller.ProcessDistResponse(Shot(4, 6, 0));   // 3 m
            _Controller.ProcessDistResponse(Shot(2, 6, 0));   // 2 m
            List<CPoint> p = Alive<CPoint>(_File);

            // 4 m + 3 m - 2 m
            _Controller.MeasurementSelected(LineBetween(p[0], p[1]));
            Press(_Controller, 0);
            Assert.Equal(EApplicationLock.LockedByApplication, _Controller.IsLocked);
            _Controller.MeasurementSelected(LineBetween(p[1], p[2]));
            Press(_Controller, 1);
            _Controller.MeasurementSelected(LineBetween(p[2], p[3]));
            Press(_Controller, 2);

            CSequence sequence = Assert.Single(Alive<CSequence>(_File));
            // the first line opens the sequence, each next one takes the operation pressed before it
            Assert.Equal(new[] { ESequenceOperation.eNone, ESequenceOperation.eAdd, ESequenceOperation.eSubtract },
                sequence.Items.Select(i => i.SequenceOperation).ToArray());
            Assert.Same(sequence, _Controller.ActiveMeasurement);
            Assert.Equal(5.0, Result("DISTSLOPE"), 6);
            Assert.Equal(5.0, Result("DISTHOR"), 6);
            Assert.Equal(EApplicationLock.Unlocked, _Controller.IsLocked);

            // clear: the sequence goes, its lines stay
            User.MenuAnswers.Enqueue(CClearPopup.ClearSequence);
            Press(_Controller, 9);
            Assert.Empty(Alive<CSequence>(_File));
            Assert.Equal(3, Alive<CLine>(_File).Count);
        }

        [Fact]
        public void DistoSequenceAppendedAfterSubtractTakesEachItemsOwnInvertedSign()
        {
            Load(new CDistoController());
            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(4, 3, 0));   // 4 m
            _Controller.ProcessDistResponse(Shot(4, 6, 0));   // 3 m
            _Controller.ProcessDistResponse(Shot(2, 6, 0));   // 2 m
            _Controller.ProcessDistResponse(Shot(2, 7, 0));   // 1 m
            _Controller.ProcessDistResponse(Shot(2, 9, 0));   // 2 m
            List<CPoint> p = Alive<CPoint>(_File);

            // S = 4 m + 3 m - 2 m
            _Controller.MeasurementSelected(LineBetween(p[0], p[1]));
            Press(_Controller, 0);
            _Controller.MeasurementSelected(LineBetween(p[1], p[2]));
            Press(_Controller, 1);
            _Controller.MeasurementSelected(LineBetween(p[2], p[3]));
            Press(_Controller, 2);
            CSequence s = Assert.Single(Alive<CSequence>(_File));

            // 1 m - S + 2 m = 1 - 4 - 3 + 2 + 2
            _Controller.MeasurementSelected(LineBetween(p[3], p[4]));
            Press(_Controller, 1);
            _Controller.SequenceController.AddSequenceAndContinue(s, ESequenceOperation.eAdd);
            _Controller.MeasurementSelected(LineBetween(p[4], p[5]));
            Press(_Controller, 2);

            CSequence sequence = Alive<CSequence>(_File).Single(q => q != s);
            Assert.Equal(new[] { ESequenceOperation.eNone, ESequenceOperation.eSubtract, ESequenceOperation.eSubtract, ESequenceOperation.eAdd, ESequenceOperation.eAdd },
                sequence.Items.Select(i => i.SequenceOperation).ToArray());
            Assert.Equal(-2.0, Result("DISTHOR"), 6);
        }

        [Fact]
        public void DistoClearingPointAfterPointEmptiesTheMeasurements()
        {
            Load(new CDistoController());
            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(3, 3, 0));
            _Controller.ProcessDistResponse(Shot(3, 0, 0));
            Assert.True(_Controller.GetAppTools()[9].Enabled);

            for (int i = 0; i < 5 && _File.Measurements.RealMeasurementCount > 0; i++)
            {
                User.MenuAnswers.Enqueue(CClearPopup.ClearPoint);
                Press(_Controller, 9);
            }

            Assert.Equal(0, _File.Measurements.RealMeasurementCount);
            Assert.Null(_Controller.ActivePoint);
            Assert.False(_Controller.GetAppTools()[9].Enabled);
        }

        // ---------------------------------------------------------------- AREAVOL

        /// <summary>Opens AREAVOL; the user picks the mode in the list shown (0 horizontal area, 1 slope area, 2 cancel).</summary>
        private CAreaVolController OpenAreaVol(int p_ModeChoice)
        {
            CAreaVolController areaVol = Load(new CAreaVolController());
            ManualResetEvent modeChosen = new ManualResetEvent(false);
            areaVol.ModeChanged += () => modeChosen.Set();
            User.Choose(CPopupId.GList_ChooseAreVolMode, p_ModeChoice);
            areaVol.Activate(true);
            if (p_ModeChoice == 0 || p_ModeChoice == 1)
            {
                Assert.True(modeChosen.WaitOne(10000));
            }
            // the choice is worked on the controller's work item queue, which goes on after the mode is set
            Drain(areaVol);
            return areaVol;
        }

        [Fact]
        public void AreaVolOutlineOfMeasuredPointsGivesAreaAndWithAMeasuredHeightTheVolume()
        {
            CAreaVolController areaVol = OpenAreaVol(0);
            Assert.Equal(EAreaVolMode.HorizontalArea, areaVol.Mode);

            // a 4 m x 3 m floor 1.5 m below the sensor: the first wall starts the outline, the next ones join it
            _Controller.ProcessDistResponse(Shot(-2, 1, -1.5));
            _Controller.ProcessDistResponse(Shot(2, 1, -1.5));
            Press(_Controller, 0);
            Assert.Equal(EApplicationLock.LockedByApplication, areaVol.IsLocked);
            _Controller.ProcessDistResponse(Shot(2, 4, -1.5));
            _Controller.ProcessDistResponse(Shot(-2, 4, -1.5));

            // generate: the closing line is added, the height is measured from floor to ceiling
            User.MenuAnswers.Enqueue("popups.4211.list_measure");
            Press(_Controller, 1);
            CAreaVol area = Assert.Single(Alive<CAreaVol>(_File));
            Assert.Equal(4, Alive<CLine>(_File).Count);
            Assert.Equal(12.0, Result("HORAREA"), 6);
            Assert.Equal(14.0, Result("OUTLINEHOR"), 6);
            Assert.True(double.IsNaN(Result("VOLUME")));   // no height yet

            WaitFor(() => User.Seen<CMessageOpenViewfinder>() > 0);
            Drain(areaVol);
            ISpecialController height = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.NotNull(height);
            height.ProcessDistMeasurement(_File, Shot(0, 2, -1.5), null);
            height.ProcessDistMeasurement(_File, Shot(0, 2.5, 1.0), null);

            Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            Assert.Equal(2.5, Result("VOLHEIGHT"), 6);
            Assert.Equal(30.0, Result("VOLUME"), 6);
            Assert.Equal(EApplicationLock.Unlocked, areaVol.IsLocked);
        }

        [Fact]
        public void AreaVolAGapInTheOutlineIsFilledByTheLineMeasuredBetweenAndALineIsTakenOnlyOnce()
        {
            CAreaVolController areaVol = OpenAreaVol(0);
            _Controller.ProcessDistResponse(Shot(-2, 1, -1.5));
            _Controller.ProcessDistResponse(Shot(2, 1, -1.5));
            _Controller.ProcessDistResponse(Shot(2, 4, -1.5));
            _Controller.ProcessDistResponse(Shot(-2, 4, -1.5));
            List<CPoint> p = Alive<CPoint>(_File);

            _Controller.MeasurementSelected(LineBetween(p[0], p[1]));
            Press(_Controller, 0);
            // the third wall does not touch the outline: the second wall is taken in between
            _Controller.MeasurementSelected(LineBetween(p[2], p[3]));
            Press(_Controller, 0);
            COutlineBuilder outline = Assert.IsType<COutlineBuilder>(areaVol.OpenMeasurementBuilder);
            Assert.Equal(3, outline.BorderLines.Count);
            // a wall already in the outline cannot be added again
            _Controller.MeasurementSelected(LineBetween(p[1], p[2]));
            Assert.False(_Controller.GetAppTools()[0].Enabled);

            User.MenuAnswers.Enqueue("popups.4211.list_cancel");
            Press(_Controller, 1);
            Assert.Single(Alive<CAreaVol>(_File));
            Assert.Equal(12.0, Result("HORAREA"), 6);
        }

        [Fact]
        public void AreaVolModeChoiceSetsTheResultPageAndCancelGoesBackToDisto()
        {
            CAreaVolController areaVol = OpenAreaVol(1);
            Assert.Equal(EAreaVolMode.SlopeArea, areaVol.Mode);
            Assert.True(areaVol.IsAreaSlopeVisible);
            Assert.Equal(new[] { "SLOPEVOL", "SLOPEAREA", "OUTLINESLOPE", "SLOPEHEIGHT", "DISTSLOPE", "SLOPE" },
                areaVol.Results.Select(r => r.ResultID).ToArray());
            areaVol.ExitInstance();

            _Controller = null;
            CAreaVolController cancelled = OpenAreaVol(2);
            WaitFor(() => User.Seen<CMessageOpenApplication>() > 0);
            Assert.Equal("DISTO", User.Received().OfType<CMessageOpenApplication>().Single().ApplicationId);
            Assert.Equal(EAreaVolMode.HorizontalArea, cancelled.Mode);
        }
    }
}
