// A plain stand-in for the geometry part of the Revit API (RevitAPI.dll), written from this add-in's calls:
// it is not Revit. Lengths are in feet; faces are the planar faces of straight walls. See README.md.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this / GetLength();
        public double DistanceTo(XYZ other) => (this - other).GetLength();
        public bool IsAlmostEqualTo(XYZ other) => DistanceTo(other) <= 1e-9;
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>A point on a face; the faces here are planar, with one normal everywhere, so it is not read.</summary>
    public class UV
    {
        public UV(double u, double v) { }
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point) { XYZPoint = point; }
        public XYZ XYZPoint { get; }
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public abstract IntersectionResult Project(XYZ point);
    }

    public class Line : Curve
    {
        readonly XYZ end;   // null for an unbound line

        Line(XYZ origin, XYZ direction, XYZ end) { Origin = origin; Direction = direction.Normalize(); this.end = end; }
        public static Line CreateBound(XYZ start, XYZ end)
        {
            if (start.IsAlmostEqualTo(end)) throw new ArgumentException("The curve's end points are too close to each other.");
            return new Line(start, end - start, end);
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, direction, null);
        public XYZ Origin { get; }
        public XYZ Direction { get; }
        public override XYZ GetEndPoint(int index)
        {
            if (end == null) throw new InvalidOperationException("An unbound line has no end points.");
            // Any index other than 0 gives the end point here; Revit accepts only 0 and 1 and
            // throws for other indices.
            return index == 0 ? Origin : end;
        }
        public override double Length => end == null ? double.PositiveInfinity : Origin.DistanceTo(end);
        public override IntersectionResult Project(XYZ point)
        {
            double along = (point - Origin).DotProduct(Direction);
            if (end != null) along = Math.Max(0, Math.Min(Length, along));
            // Only the point is filled in this stub; Revit's IntersectionResult also carries the
            // parameter and the distance to the curve.
            return new IntersectionResult(Origin + Direction * along);
        }
    }

    public class CurveLoop
    {
        internal readonly List<Curve> Curves = new List<Curve>();
        /// <summary>
        /// Curves are added without any check here; Revit's CurveLoop.Append throws when the curve
        /// does not start where the loop's last curve ends.
        /// </summary>
        public void Append(Curve curve) => Curves.Add(curve);
    }

    public class Solid : GeometryObject
    {
        internal Solid(IList<CurveLoop> profile, XYZ direction, double distance) { Profile = profile; Direction = direction; Distance = distance; }
        internal IList<CurveLoop> Profile { get; }
        internal XYZ Direction { get; }
        internal double Distance { get; }
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// The stub only records its arguments; Revit builds the solid and throws for profile loops
        /// that are not closed and planar.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist) =>
            new Solid(profileLoops, extrusionDir, extrusionDist);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    /// <summary>A vertical planar face: its centre, its outward normal and its half extents across and up.</summary>
    public class Face : GeometryObject
    {
        readonly double halfWidth, halfHeight;

        internal Face(XYZ origin, XYZ normal, double halfWidth, double halfHeight)
        {
            Origin = origin; Normal = normal; this.halfWidth = halfWidth; this.halfHeight = halfHeight;
        }
        internal XYZ Origin { get; }
        internal XYZ Normal { get; }
        public XYZ ComputeNormal(UV point) => Normal;

        /// <summary>Where a line from origin along the unit direction meets the face's plane, as a distance along it.</summary>
        internal double Along(XYZ origin, XYZ direction)
        {
            double facing = direction.DotProduct(Normal);
            if (Math.Abs(facing) < 1e-9) throw new ArgumentException("The reference's plane runs along the line.");
            return (Origin - origin).DotProduct(Normal) / facing;
        }
        internal bool Holds(XYZ point)
        {
            XYZ offset = point - Origin;
            return Math.Abs(offset.Z) <= halfHeight + 1e-9 && Math.Abs(offset.DotProduct(Normal.CrossProduct(XYZ.BasisZ))) <= halfWidth + 1e-9;
        }
    }
}
