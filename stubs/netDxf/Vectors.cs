// Small stand-in for the netDxf library: the vectors, colours and version the parts use.
using System;

namespace netDxf
{
    public struct Vector2f
    {
        public float X;
        public float Y;

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3f
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3f operator +(Vector3f a, Vector3f b) { return new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static Vector3f operator -(Vector3f a, Vector3f b) { return new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public static Vector3f operator *(Vector3f a, float f) { return new Vector3f(a.X * f, a.Y * f, a.Z * f); }
    }

    /// <summary>AutoCAD colour index (group code 62).</summary>
    public class AciColor
    {
        public static readonly AciColor ByLayer = new AciColor(256);
        public static readonly AciColor Red = new AciColor(1);
        public static readonly AciColor Green = new AciColor(3);
        public static readonly AciColor Cyan = new AciColor(4);
        public static readonly AciColor Blue = new AciColor(5);
        public static readonly AciColor Magenta = new AciColor(6);
        public static readonly AciColor Default = new AciColor(7);
        public static readonly AciColor DarkGrey = new AciColor(8);

        public short Index { get; private set; }

        public AciColor(short index)
        {
            Index = index;
        }
    }
}

namespace netDxf.Header
{
    public enum DxfVersion
    {
        /// <summary>R12, written as AC1009</summary>
        AutoCad12
    }
}
