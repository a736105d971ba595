// Small stand-in for the netDxf library: the drawing entities the parts write and read.
using System.Collections.Generic;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities
{
    public interface IEntityObject
    {
        Layer Layer { get; set; }
        AciColor Color { get; set; }
    }

    public interface IPolyline : IEntityObject
    {
    }

    /// <summary>
    /// Entities in this stub start with no colour, so Head writes no group 62 for them; netDxf
    /// entities start as ByLayer.
    /// </summary>
    public abstract class EntityObject : IEntityObject
    {
        public Layer Layer { get; set; }

        /// <summary>null: the colour of the layer</summary>
        public AciColor Color { get; set; }
    }

    public class Point : EntityObject
    {
        public Vector3f Location { get; set; }

        public Point(Vector3f location)
        {
            Location = location;
        }
    }

    public class Line : EntityObject
    {
        public Vector3f StartPoint { get; set; }
        public Vector3f EndPoint { get; set; }

        public Line(Vector3f startPoint, Vector3f endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
    }

    public class Circle : EntityObject
    {
        public Vector3f Center { get; set; }
        public float Radius { get; set; }

        public Circle(Vector3f center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }

    /// <summary>Justification: horizontal (group 72) = value % 10, vertical (group 73) = value / 10.</summary>
    public enum TextAlignment
    {
        /// <summary>
        /// This stub has only six justifications; netDxf's TextAlignment has others as well, such
        /// as TopRight and MiddleLeft.
        /// </summary>
        BaselineLeft = 0,
        BottomLeft = 10,
        BottomCenter = 11,
        BottomRight = 12,
        MiddleCenter = 21,
        TopLeft = 30
    }

    public class Text : EntityObject
    {
        public string Value { get; set; }
        public Vector3f BasePoint { get; set; }
        public float Height { get; set; }
        public float Rotation { get; set; }
        public TextAlignment Alignment { get; set; }

        public Text(string value, Vector3f basePoint, float height)
        {
            Value = value;
            BasePoint = basePoint;
            Height = height;
            Alignment = TextAlignment.BaselineLeft;
        }
    }

    public class Insert : EntityObject
    {
        public Block Block { get; private set; }
        public Vector3f InsertionPoint { get; set; }
        public Vector3f Scale { get; set; }

        public Insert(Block block) : this(block, new Vector3f(0, 0, 0))
        {
        }

        public Insert(Block block, Vector3f insertionPoint)
        {
            Block = block;
            InsertionPoint = insertionPoint;
            Scale = new Vector3f(1, 1, 1);
        }
    }

    public class PolylineVertex : EntityObject
    {
        public Vector2f Location { get; set; }

        public PolylineVertex(float x, float y)
        {
            Location = new Vector2f(x, y);
        }
    }

    /// <summary>A 2D polyline (POLYLINE with VERTEX entities).</summary>
    public class Polyline : EntityObject, IPolyline
    {
        public List<PolylineVertex> Vertexes { get; private set; }
        public bool IsClosed { get; set; }

        public Polyline(List<PolylineVertex> vertexes, bool isClosed)
        {
            Vertexes = vertexes;
            IsClosed = isClosed;
        }
    }

    public class Polyline3dVertex : EntityObject
    {
        public Vector3f Location { get; set; }

        public Polyline3dVertex(Vector3f location)
        {
            Location = location;
        }
    }

    /// <summary>A 3D polyline (POLYLINE flag 8 with VERTEX entities flag 32).</summary>
    public class Polyline3d : EntityObject, IPolyline
    {
        public List<Polyline3dVertex> Vertexes { get; private set; }
        public bool IsClosed { get; set; }

        public Polyline3d(List<Polyline3dVertex> vertexes, bool isClosed)
        {
            Vertexes = vertexes;
            IsClosed = isClosed;
        }
    }

    public class LightWeightPolylineVertex
    {
        public Vector2f Location { get; set; }

        public LightWeightPolylineVertex(float x, float y)
        {
            Location = new Vector2f(x, y);
        }
    }

    /// <summary>LWPOLYLINE, as later DXF versions write 2D polylines (read only here).</summary>
    public class LightWeightPolyline : EntityObject, IPolyline
    {
        public List<LightWeightPolylineVertex> Vertexes { get; private set; }
        public bool IsClosed { get; set; }

        public LightWeightPolyline(List<LightWeightPolylineVertex> vertexes, bool isClosed)
        {
            Vertexes = vertexes;
            IsClosed = isClosed;
        }
    }
}
