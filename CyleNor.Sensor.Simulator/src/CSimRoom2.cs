///using statements
using System.Windows.Forms;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    ///     Room with inclination angle
    /// </summary>
    public class CSimRoom2 : CSimRoom
    {
        /// <summary>
        ///     Constructor, building the scene
        /// </summary>
        /// <param name="sensorData"></param>
        public CSimRoom2(HardwareInterface.ISensorData sensorData)
            : base(sensorData)
        {
        }


        /// <returns>which kind of scene is implemented by the scene</returns>
        public override ESceneKind Kind()
        {
            return ESceneKind.Room2;
        }

        /// <summary>
        ///     Build the base room and add its walls and the sensor support
        /// </summary>
        protected override void InitRoom()
        {
            // The base room is built first, so the triangles below are appended after whatever the
            // base room puts into Scene.
            base.InitRoom();

            //reference points used for triangles
            CModelPoint p0 = new CModelPoint(3, 4, 0);
            // These eight points are the corners of a box that spans x 3 to 3.2, y 3.9 to 4 and z
            // 0 to Height; names ending in O lie on the y = 3.9 side.
            CModelPoint p0O = new CModelPoint(3, 3.9, 0);
            CModelPoint p1O = new CModelPoint(3.2, 3.9, 0);
            CModelPoint p1 = new CModelPoint(3.2, 4, 0);
            CModelPoint p2 = new CModelPoint(3, 4, Height);
            CModelPoint p2O = new CModelPoint(3, 3.9, Height);
            CModelPoint p3O = new CModelPoint(3.2, 3.9, Height);
            CModelPoint p3 = new CModelPoint(3.2, 4, Height);

            //scene triangles

            //first object (wall 3)
            Scene.Add(new CTriangle(p0, p0O, p2));
            // Each face is split into two triangles that share a diagonal; this pair covers the x
            // = 3 face (p0, p0O, p2, p2O).
            Scene.Add(new CTriangle(p2O, p2, p0O));

            // This pair covers the y = 3.9 face.
            Scene.Add(new CTriangle(p0O, p1O, p2O));
            Scene.Add(new CTriangle(p3O, p2O, p1O));

            // This pair covers the x = 3.2 face; no triangles are added for the y = 4 face, the
            // top or the bottom.
            Scene.Add(new CTriangle(p1O, p1, p3O));
            Scene.Add(new CTriangle(p3, p3O, p1));

            //second one (wall 4)
            CModelPoint p4 = new CModelPoint(3, 4, Height);
            // Wall 4 has the same x and y footprint as wall 3 but runs only from z = 2.35 up to
            // Height; p4, p7, p8 and p11 repeat p2, p3, p2O and p3O.
            CModelPoint p5 = new CModelPoint(3, 4, 2.35);
            CModelPoint p6 = new CModelPoint(3.2, 4, 2.35);
            CModelPoint p7 = new CModelPoint(3.2, 4, Height);
            CModelPoint p8 = new CModelPoint(3, 3.9, Height);
            CModelPoint p9 = new CModelPoint(3, 3.9, 2.35);
            CModelPoint p10 = new CModelPoint(3.2, 3.9, 2.35);
            CModelPoint p11 = new CModelPoint(3.2, 3.9, Height);

            //triangles of wall 4
            Scene.Add(new CTriangle(p4, p5, p8));
            // This pair covers the x = 3 face between z = 2.35 and Height.
            Scene.Add(new CTriangle(p9, p8, p5));

            // This pair covers the horizontal face at z = 2.35, spanning both x and y.
            Scene.Add(new CTriangle(p5, p6, p9));
            Scene.Add(new CTriangle(p10, p9, p6));

            // This pair covers the x = 3.2 face, closing the three sides of wall 4 that are built.
            Scene.Add(new CTriangle(p6, p7, p10));
            Scene.Add(new CTriangle(p11, p10, p7));

            //sensor support (footstep)
            CModelPoint p12 = new CModelPoint(0, 2, 0);
            // The support box spans x from 0 to SensorHeight and y from 2 to 2.15, and runs the
            // full z range from 0 to Height.
            CModelPoint p13 = new CModelPoint(SensorHeight, 2, 0);
            CModelPoint p14 = new CModelPoint(SensorHeight, 2.15, 0);
            CModelPoint p15 = new CModelPoint(0, 2.15, 0);
            CModelPoint p16 = new CModelPoint(0, 2, Height);
            CModelPoint p17 = new CModelPoint(SensorHeight, 2, Height);
            CModelPoint p18 = new CModelPoint(SensorHeight, 2.15, Height);
            CModelPoint p19 = new CModelPoint(0, 2.15, Height);

            //triangles of footstep
            Scene.Add(new CTriangle(p12, p13, p16));
            // This pair covers the y = 2 face.
            Scene.Add(new CTriangle(p17, p16, p13));

            // This pair covers the x = SensorHeight face.
            Scene.Add(new CTriangle(p13, p14, p17));
            Scene.Add(new CTriangle(p18, p17, p14));

            // This pair covers the y = 2.15 face; the x = 0 face and the ends are not added.
            Scene.Add(new CTriangle(p14, p15, p18));
            Scene.Add(new CTriangle(p19, p18, p15));
        }
    }
}
