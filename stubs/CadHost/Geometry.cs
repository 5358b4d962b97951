// Stand-in for the CAD host's .NET API (Teigha.Geometry): only what the plug-in, the example host
// and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Teigha.Geometry
{
    public struct Point3d
    {
        public static readonly Point3d Origin = new Point3d(0, 0, 0);

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        /// <summary>The point's coordinates along the plane's axes, relative to its origin.</summary>
        public Point2d Convert2d(Plane plane)
        {
            Vector3d d = this - plane.Origin;
            return new Point2d(d.DotProduct(plane.XAxis), d.DotProduct(plane.YAxis));
        }

        public override string ToString()
        {
            // Rounded to six decimals; adding 0.0 turns a negative zero into zero.
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})",
                Math.Round(X, 6) + 0.0, Math.Round(Y, 6) + 0.0, Math.Round(Z, 6) + 0.0);
        }
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(DotProduct(this));

        public Vector3d DivideBy(double d) => new Vector3d(X / d, Y / d, Z / d);

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
            : this(origin, uAxis.CrossProduct(vAxis))
        {
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal.DivideBy(normal.Length);
            // The in-plane axes follow the arbitrary-axis rule of DXF object coordinate systems.
            Vector3d near = Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1);
            XAxis = near.CrossProduct(Normal);
            XAxis = XAxis.DivideBy(XAxis.Length);
            YAxis = Normal.CrossProduct(XAxis);
        }

        public Point3d Origin { get; }
        public Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }
    }

    public struct Matrix3d
    {
        Matrix3d(Vector3d translation)
        {
            Translation = translation;
        }

        /// <summary>
        /// This Matrix3d keeps only a translation vector, made through Displacement, unlike the
        /// library's Matrix3d, which is a full 4×4 transform.
        /// </summary>
        internal Vector3d Translation { get; }

        public static Matrix3d Displacement(Vector3d vector) => new Matrix3d(vector);
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public class IntegerCollection : List<int>
    {
    }
}
