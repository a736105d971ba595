///using statements
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    ///     Cartesian frame
    /// </summary>
    public class CSimRoom3 : CSimRoom
    {
        /// <summary>
        ///     Constructor, building the scene
        /// </summary>
        /// <param name="sensorData"></param>
        public CSimRoom3(HardwareInterface.ISensorData sensorData)
            : base(sensorData)
        {
        }

        /// <returns>which kind of scene is implemented by the scene</returns>
        public override ESceneKind Kind()
        {
            return ESceneKind.Room3;
        }

        /// <summary>
        ///     Build a room with walls
        /// </summary>
        protected override void InitRoom()
        {
            // Scene is replaced rather than built by the base room, so this room holds only the
            // triangles added below.
            Scene = new List<CTriangle>();

            // The floor is 6 by 4 at z = 0. The ceiling corners at x = 0 use Height2 (3.6) and
            // those at x = 6 use Height1 (2.4), so the ceiling drops 1.2 over the 6 length.
            CModelPoint p0 = new CModelPoint(0, 0, 0);
            CModelPoint p1 = new CModelPoint(6, 0, 0);
            CModelPoint p2 = new CModelPoint(6, 4, 0);
            CModelPoint p3 = new CModelPoint(0, 4, 0);
            CModelPoint p4 = new CModelPoint(0, 0, Height2);
            CModelPoint p5 = new CModelPoint(6, 0, Height1);
            CModelPoint p6 = new CModelPoint(6, 4, Height1);
            CModelPoint p7 = new CModelPoint(0, 4, Height2);

            //floor
            Scene.Add(new CTriangle(p0, p1, p2));
            // Two triangles share the p0 to p2 diagonal to cover the floor.
            Scene.Add(new CTriangle(p0, p2, p3));

            //ceiling
            Scene.Add(new CTriangle(p4, p6, p5));
            // The ceiling is split along the p4 to p6 diagonal, and it is inclined.
            Scene.Add(new CTriangle(p4, p7, p6));

            //wall next to the door
            Scene.Add(new CTriangle(p0, p3, p7));
            // The x = 0 wall reaches up to Height2.
            Scene.Add(new CTriangle(p0, p7, p4));

            //walls behind
            Scene.Add(new CTriangle(p1, p6, p2));
            // The x = 6 wall reaches only up to Height1.
            Scene.Add(new CTriangle(p1, p5, p6));

            //wall with windows
            Scene.Add(new CTriangle(p0, p5, p1));
            // The y = 0 and y = 4 walls are trapezoids whose top edge follows the sloped ceiling.
            Scene.Add(new CTriangle(p0, p4, p5));
            Scene.Add(new CTriangle(p3, p2, p6));
            Scene.Add(new CTriangle(p3, p6, p7));

            // The sensor sits at x 1, y 3, at SensorHeight, and is created with 0 as its second
            // argument.
            SensorLocation = new CSensorLocation(new CModelPoint(1, 3, SensorHeight), 0);
        }
        /// <summary>
        /// Height2 is Height1 plus 1.2, which is 3.6.
        /// </summary>
        public const double Height1 = 2.4;
        public const double Height2 = 2.4 + 1.2;
    }
}
