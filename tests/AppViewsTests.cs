/*
 * Checks two application views under WinForms: the storage usage panel and the toolkit's
 * meter-mark plotter. One panel takes a series of usage values, and both its picture and its label
 * are checked after each value. The plotter type is internal to its assembly, so it is created and
 * called only through reflection. Initialize sets the scale for an extent and a padded frame, and
 * the mapping calls made after it are checked against that scale.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CyleNor.Application.ProjectManager.UserInterface;
using CyleNor.Core.GeoMath;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// Rules of the application views (PROJECTMANAGER, TOOLKIT): the storage usage panel's
    /// icon ranges and the toolkit plotter's world-to-panel transform. WinForms: run under xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class AppViewsTests : CTestEnvironment
    {
        public AppViewsTests() : base(ETestSetup.Configuration | ETestSetup.InBin)
        {
        }

        [Fact]
        public void StorageUsagePicksTheIconByRangeAndShowsErrorBelowZero()
        {
            // Four distinct bitmaps let Assert.Same tell the icons apart by reference: index 0 is
            // the error icon, and 1 to 3 rise with usage.
            Image[] icons = new Image[] { new Bitmap(1, 1), new Bitmap(1, 1), new Bitmap(1, 1), new Bitmap(1, 1) };
            using (CPnlStatusStorageUsage panel = new CPnlStatusStorageUsage())
            {
                panel.StatusIcons = icons;
                PictureBox icon = (PictureBox)panel.Controls["_Icon"];
                Label label = (Label)panel.Controls["_LblUsage"];

                // The pairs 44/45 and 89/90 sit on the range edges: 0 to 44 gives icon 1, 45 to 89
                // gives icon 2, and 90 and above gives icon 3, while -1 gives icon 0 with the text
                // Error.
                int[] usages = { 0, 44, 45, 89, 90, 120, -1 };
                int[] expectedIcons = { 1, 1, 2, 2, 3, 3, 0 };
                string[] expectedTexts = { "0%", "44%", "45%", "89%", "90%", "120%", "Error" };
                for (int i = 0; i < usages.Length; i++)
                {
                    panel.UsageValue = usages[i];
                    Assert.Same(icons[expectedIcons[i]], icon.Image);
                    Assert.Equal(expectedTexts[i], label.Text);
                }
            }
        }

        [Fact]
        public void ToolPlotterFitsTheExtentWithOneScaleCentresItAndFlipsY()
        {
            // the plotters are internal to the TOOLKIT view
            Type type = Type.GetType("CyleNor.Application.Toolkit.UserInterface.CMeterMarkPlotter, CyleNor.Application.Toolkit.UserInterface", true);
            object plotter = Activator.CreateInstance(type, true);
            // GetMethod without binding flags finds only public members, so these methods must
            // stay public on the internal type.
            MethodInfo screen = type.GetMethod("ScreenCoordintes");
            MethodInfo world = type.GetMethod("Point2D");

            using (Bitmap bitmap = new Bitmap(220, 120))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // 20 x 5 on a 200 x 100 frame: X decides the scale (0.1 per pixel), Y is centred
                bool ok = (bool)type.GetMethod("Initialize").Invoke(plotter, new object[]
                    { graphics, new CDimension2D(0, 0, 20, 5), new Size(220, 120), new Padding(10) });
                Assert.True(ok);
                // The frame is 220 x 120 less 10 on each side; Y alone would need only 0.05 per
                // pixel, so the larger 0.1 is used and both axes fit.
                Assert.Equal(0.1, (double)type.GetProperty("ZoomFactor").GetValue(plotter), 9);

                // At 0.1 the extent is 200 x 50 pixels, and the 50 spare rows split 25 above and
                // 25 below. Y therefore spans row 35 at the top to row 85 at the bottom, with
                // world Y 0 on row 85.
                Assert.Equal(new Point(10, 85), (Point)screen.Invoke(plotter, new object[] { new CPoint2D(0, 0) }));
                Assert.Equal(new Point(210, 35), (Point)screen.Invoke(plotter, new object[] { new CPoint2D(20, 5) }));

                CPoint2D back = (CPoint2D)world.Invoke(plotter, new object[] { new Point(210, 35) });
                Assert.Equal(20.0, back.X, 6);
                Assert.Equal(5.0, back.Y, 6);

                // nothing to show: no zoom, nothing is drawn
                Assert.False((bool)type.GetMethod("Initialize").Invoke(plotter, new object[]
                    { graphics, null, new Size(220, 120), new Padding(10) }));
            }
        }
    }
}
