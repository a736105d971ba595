using System.Drawing;
using System.Windows.Forms;
using CyleNor.Application.Disto.UserInterface;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The DISTO view (CyleNor.Application.Disto.UserInterface): the plotter's mapping between the sketch (metres)
    /// and the plot box (pixels) under zoom and panning, and the status ruler's length for a zoom factor. WinForms:
    /// run under xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class DistoViewTests : CTestEnvironment
    {
        // the texts are read from ./popups
        public DistoViewTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.InBin)
        {
        }

        private static void AssertPoint(double p_X, double p_Y, CPoint2D p_Point)
        {
            Assert.Equal(p_X, p_Point.X, 9);
            Assert.Equal(p_Y, p_Point.Y, 9);
        }

        [Fact]
        public void PlotterFitsTheSketchIntoTheMarginsAndZoomsAndPansAboutTheViewCentre()
        {
            using (Bitmap bitmap = new Bitmap(240, 140))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                CPlotter plotter = new CPlotter();
                double reported = double.NaN;
                plotter.ZoomFactorChanged += p_ZoomFactor => reported = p_ZoomFactor;
                CDimension2D sketch = new CDimension2D(0, 0, 20, 10);
                Size panel = new Size(240, 140);
                Padding margin = new Padding(20);

                // 20 m x 10 m into a 200 x 100 pixel frame: 0.1 m per pixel, the frame centre
                // (120, 70) is the sketch centre, the frame's top left corner the sketch's
                Assert.True(plotter.Initialize(graphics, sketch, panel, margin));
                Assert.Equal(0.1, plotter.CurrentZoomFactor, 12);
                Assert.Equal(0.1, reported, 12);
                AssertPoint(10, 5, plotter.Point2D(new Point(120, 70)));
                AssertPoint(0, 10, plotter.Point2D(new Point(20, 20)));
                // the snap radius is the screen snap radius in metres at this zoom
                Assert.Equal(CConfiguration.Instance.SystemSettings.ScreenSnapRadius * 0.1, plotter.CurrentSnapRadius, 9);

                // zoom 2x about the centre: 0.05 m per pixel, the corner now shows (5, 7.5)
                plotter.SetZoom(2, false);
                plotter.Initialize(graphics, sketch, panel, margin);
                Assert.Equal(0.05, reported, 12);
                AssertPoint(10, 5, plotter.Point2D(new Point(120, 70)));
                AssertPoint(5, 7.5, plotter.Point2D(new Point(20, 20)));

                // dragging the sketch 10 px left and 4 px down moves the view 0.5 m right and
                // 0.2 m up, and the pan outlasts the next paint
                plotter.Panning(10, -4);
                plotter.Initialize(graphics, sketch, panel, margin);
                AssertPoint(10.5, 5.2, plotter.Point2D(new Point(120, 70)));

                // while zoomed the view can be centred on an item
                plotter.Panning(new CPoint2D(15, 8));
                AssertPoint(15, 8, plotter.Point2D(new Point(120, 70)));

                // zoom all: the whole sketch again, centred
                plotter.SetZoom(1, true);
                plotter.Initialize(graphics, sketch, panel, margin);
                Assert.True(plotter.ZoomAll);
                Assert.Equal(0.1, reported, 12);
                AssertPoint(10, 5, plotter.Point2D(new Point(120, 70)));

                // nothing to plot: no scale
                Assert.False(plotter.Initialize(graphics, null, panel, margin));
                Assert.Equal(0.0, reported);
            }
        }

        [Fact]
        public void RulerShowsTheLongest125LengthThatFitsAHundredPixelsInTheUsersUnit()
        {
            using (Bitmap bitmap = new Bitmap(240, 140))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                CPlotter plotter = new CPlotter();
                using (CPnlStatusRuler ruler = new CPnlStatusRuler(plotter))
                {
                    Control button = ruler.Controls[0];
                    Assert.Equal(string.Empty, button.Text);

                    // 8 m x 4 m into 200 x 100 pixels: 0.04 m per pixel, 100 pixels are 4 m and
                    // the ruler takes 2 m of the 1-2-5 series
                    CConfiguration.Instance.UserSettings.UnitDistance = EUnitDistance.Meter;
                    plotter.Initialize(graphics, new CDimension2D(0, 0, 8, 4), new Size(240, 140), new Padding(20));
                    Assert.Equal(CLocalization.Instance.GetLocalizedRulerValue(2), button.Text);

                    // in centimetres at 0.013 m per pixel 100 pixels are 130 cm: the ruler takes 100 cm
                    CConfiguration.Instance.UserSettings.UnitDistance = EUnitDistance.Centimeter;
                    plotter.Initialize(graphics, new CDimension2D(0, 0, 2.6, 1.3), new Size(240, 140), new Padding(20));
                    Assert.Equal(CLocalization.Instance.GetLocalizedRulerValue(100), button.Text);

                    // without a scale the ruler has no label (and hides)
                    plotter.Initialize(graphics, null, new Size(240, 140), new Padding(20));
                    Assert.Equal(string.Empty, button.Text);
                }
            }
        }
    }
}
