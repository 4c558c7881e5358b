// Stand-in for the Revit host API (not Revit): a plain in-memory model. Points and vectors with real vector maths.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>An immutable 3D point or vector in feet; equality is by reference, as the callers expect.</summary>
    public partial class XYZ
    {
        internal const double Tolerance = 1e-9;

        public XYZ() : this(0, 0, 0)
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        internal XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        internal XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        internal XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        internal XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        internal XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        internal double GetLength() => Math.Sqrt(DotProduct(this));

        /// <summary>Unit vector in the same direction; a zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double length = GetLength();
            return length < Tolerance ? new XYZ(0, 0, 0) : Divide(length);
        }

        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        /// <summary>Angle between the two vectors, 0 to π.</summary>
        public double AngleTo(XYZ source)
        {
            double lengths = GetLength() * source.GetLength();
            if (lengths < Tolerance)
            {
                return 0;
            }
            double cos = Math.Max(-1, Math.Min(1, DotProduct(source) / lengths));
            return Math.Acos(cos);
        }

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);

        /// <summary>True when the two differ by no more than the tolerance in each coordinate.</summary>
        internal bool IsAlmostEqualTo(XYZ source, double tolerance) =>
            Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    /// <summary>A 2D point in a face's or plane's parameter space.</summary>
    public partial class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        internal double U { get; }
        internal double V { get; }

        public override string ToString() => "(" + U + ", " + V + ")";
    }
}
