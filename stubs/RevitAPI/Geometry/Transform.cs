// Stand-in for the Revit host API (not Revit): a plain in-memory model. Affine transforms with real maths.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>An affine transform: three basis vectors (columns) and an origin.</summary>
    public partial class Transform
    {
        private readonly XYZ[] basis;

        private Transform(XYZ x, XYZ y, XYZ z, XYZ origin)
        {
            basis = new[] { x, y, z };
            Origin = origin;
        }

        internal static Transform Identity => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);

        public XYZ Origin { get; private set; } = XYZ.Zero;
        internal XYZ BasisX => basis[0];
        internal XYZ BasisY => basis[1];
        internal XYZ BasisZ => basis[2];

        public XYZ get_Basis(int index) => basis[index];

        internal XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        /// <summary>This transform applied after the other one: result.OfPoint(p) = this.OfPoint(right.OfPoint(p)).</summary>
        internal Transform Multiply(Transform right) =>
            new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin));

        internal static Transform CreateTranslation(XYZ vector) => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, vector);

        /// <summary>Rotation by the angle (radians, right-handed) about an axis through the point.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rotate = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var rotation = new Transform(rotate(XYZ.BasisX), rotate(XYZ.BasisY), rotate(XYZ.BasisZ), XYZ.Zero);
            rotation.Origin = origin - rotation.OfVector(origin);
            return rotation;
        }
    }
}
