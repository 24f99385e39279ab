// Stand-in for Revit's API (Autodesk.Revit.DB geometry): Revit is the host and cannot be had here.
// Planar geometry only: solids bounded by planar polygon faces, and bounded lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A point or a vector in feet. It keeps reference equality, as the add-in keys dictionaries by
    /// XYZ objects.
    /// </summary>
    public class XYZ
    {
        private const double Tolerance = 1.0e-9;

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

        public static XYZ Zero => new XYZ();
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double value) => new XYZ(a.X * value, a.Y * value, a.Z * value);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public double DistanceTo(XYZ source) => (this - source).GetLength();

        /// <summary>
        /// The unit vector, or zero when the vector is almost zero.
        /// </summary>
        public XYZ Normalize()
        {
            double length = GetLength();
            return length < Tolerance ? new XYZ() : this * (1 / length);
        }

        public bool IsAlmostEqualTo(XYZ source) =>
            Math.Abs(X - source.X) < Tolerance && Math.Abs(Y - source.Y) < Tolerance && Math.Abs(Z - source.Z) < Tolerance;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z);
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    /// <summary>
    /// A translation: the only kind of placement that the host gives links and instances here.
    /// </summary>
    public class Transform
    {
        private Transform(XYZ origin)
        {
            Origin = origin;
        }

        public static Transform Identity => new Transform(XYZ.Zero);

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);

        public XYZ Origin { get; }

        public XYZ OfPoint(XYZ point) => point + Origin;
    }

    public class Options
    {
    }

    public enum SetComparisonResult
    {
        Disjoint,
        Overlap
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, UV uvPoint, double distance)
        {
            XYZPoint = point;
            UVPoint = uvPoint;
            Distance = distance;
        }

        public XYZ XYZPoint { get; }
        public UV UVPoint { get; }
        public double Distance { get; }
    }

    public class IntersectionResultArray : List<IntersectionResult>
    {
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// Lengths below this, in feet, count as zero when geometry is compared.
        /// </summary>
        internal const double Tolerance = 1.0e-6;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A family's own geometry placed by a transform, as Revit wraps the geometry of family instances.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly List<GeometryObject> symbolGeometry;
        private readonly Transform transform;

        /// <summary>
        /// Solids and lines, in the family's own coordinates.
        /// </summary>
        public GeometryInstance(IEnumerable<GeometryObject> symbolGeometry, Transform transform)
        {
            this.symbolGeometry = symbolGeometry.ToList();
            this.transform = transform;
        }

        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbolGeometry.Select(Placed));

        private GeometryObject Placed(GeometryObject geometry)
        {
            if (geometry is Solid solid)
            {
                return SolidUtils.CreateTransformed(solid, transform);
            }
            Line line = (Line)geometry;
            return Line.CreateBound(transform.OfPoint(line.GetEndPoint(0)), transform.OfPoint(line.GetEndPoint(1)));
        }
    }

    public class FaceArray : List<Face>
    {
    }

    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces)
        {
            Faces = new FaceArray();
            Faces.AddRange(faces);
        }

        /// <summary>
        /// An axis-aligned box, its faces turned outward (the host's way to give elements a body).
        /// </summary>
        public static Solid CreateBox(XYZ min, XYZ max)
        {
            XYZ C(double x, double y, double z) => new XYZ(x, y, z);
            double x0 = min.X, y0 = min.Y, z0 = min.Z, x1 = max.X, y1 = max.Y, z1 = max.Z;
            return new Solid(new[]
            {
                new PlanarFace(C(x0, y0, z0), C(x0, y1, z0), C(x1, y1, z0), C(x1, y0, z0)),
                new PlanarFace(C(x0, y0, z1), C(x1, y0, z1), C(x1, y1, z1), C(x0, y1, z1)),
                new PlanarFace(C(x0, y0, z0), C(x1, y0, z0), C(x1, y0, z1), C(x0, y0, z1)),
                new PlanarFace(C(x0, y1, z0), C(x0, y1, z1), C(x1, y1, z1), C(x1, y1, z0)),
                new PlanarFace(C(x0, y0, z0), C(x0, y0, z1), C(x0, y1, z1), C(x0, y1, z0)),
                new PlanarFace(C(x1, y0, z0), C(x1, y1, z0), C(x1, y1, z1), C(x1, y0, z1))
            });
        }

        public FaceArray Faces { get; }

        /// <summary>
        /// Divergence theorem over the outward faces: a third of the sum of each face's area vector
        /// dotted with a point of the face.
        /// </summary>
        public double Volume => Faces.Cast<PlanarFace>().Sum(face => face.AreaVector.DotProduct(face.Origin)) / 3;
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) =>
            new Solid(solid.Faces.Select(face => face.Transformed(transform)));
    }

    public class EdgeArray : List<Edge>
    {
    }

    public class EdgeArrayArray : List<EdgeArray>
    {
    }

    public class Edge : GeometryObject
    {
        private readonly XYZ start;
        private readonly XYZ end;

        internal Edge(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public Curve AsCurve() => Line.CreateBound(start, end);

        /// <summary>
        /// The point at the normalized parameter: 0 is the edge's start, 1 its end.
        /// </summary>
        public XYZ Evaluate(double param) => start + (end - start) * param;
    }

    public abstract class Face : GeometryObject
    {
        public abstract EdgeArrayArray EdgeLoops { get; }

        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);

        public abstract IntersectionResult Project(XYZ point);

        public abstract XYZ Evaluate(UV parameters);

        public abstract XYZ ComputeNormal(UV point);

        internal abstract Face Transformed(Transform transform);
    }

    /// <summary>
    /// A planar polygon: the first loop is the outer boundary, counter-clockwise seen from the side
    /// the normal points to; further loops are holes, the other way round.
    /// </summary>
    public class PlanarFace : Face
    {
        private readonly List<List<XYZ>> loops;

        public PlanarFace(params XYZ[] outerLoop) : this(new[] { outerLoop })
        {
        }

        public PlanarFace(IEnumerable<IEnumerable<XYZ>> loops)
        {
            this.loops = loops.Select(loop => loop.ToList()).ToList();
            List<XYZ> outer = this.loops[0];
            AreaVector = this.loops.Aggregate(XYZ.Zero, (sum, loop) => sum + NewellArea(loop));
            FaceNormal = NewellArea(outer).Normalize();
            Origin = outer[0];
            XVector = (outer[1] - outer[0]).Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }

        internal XYZ AreaVector { get; }

        public override EdgeArrayArray EdgeLoops
        {
            get
            {
                EdgeArrayArray result = new EdgeArrayArray();
                foreach (List<XYZ> loop in loops)
                {
                    EdgeArray edges = new EdgeArray();
                    edges.AddRange(loop.Select((point, i) => new Edge(point, loop[(i + 1) % loop.Count])));
                    result.Add(edges);
                }
                return result;
            }
        }

        /// <summary>
        /// Overlap, with the crossing point, when the bounded line passes through the polygon;
        /// Disjoint when it misses it, runs parallel to the plane or lies in it.
        /// </summary>
        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = null;
            XYZ start = curve.GetEndPoint(0);
            XYZ end = curve.GetEndPoint(1);
            double startHeight = (start - Origin).DotProduct(FaceNormal);
            double endHeight = (end - Origin).DotProduct(FaceNormal);
            if (Math.Abs(startHeight - endHeight) < Tolerance)
            {
                return SetComparisonResult.Disjoint;
            }
            double parameter = startHeight / (startHeight - endHeight);
            double slack = Tolerance / start.DistanceTo(end);
            XYZ point = start + (end - start) * parameter;
            if (parameter < -slack || parameter > 1 + slack || !Contains(point))
            {
                return SetComparisonResult.Disjoint;
            }
            results = new IntersectionResultArray { new IntersectionResult(point, ToUV(point), 0) };
            return SetComparisonResult.Overlap;
        }

        /// <summary>
        /// The foot of the perpendicular on the plane, or null when it falls outside the face.
        /// </summary>
        public override IntersectionResult Project(XYZ point)
        {
            XYZ foot = point - FaceNormal * (point - Origin).DotProduct(FaceNormal);
            return Contains(foot) ? new IntersectionResult(foot, ToUV(foot), point.DistanceTo(foot)) : null;
        }

        public override XYZ Evaluate(UV parameters) => Origin + XVector * parameters.U + YVector * parameters.V;

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        internal override Face Transformed(Transform transform) =>
            new PlanarFace(loops.Select(loop => loop.Select(transform.OfPoint)));

        private UV ToUV(XYZ point) => new UV((point - Origin).DotProduct(XVector), (point - Origin).DotProduct(YVector));

        /// <summary>
        /// Even-odd test in the face's own UV plane over all loops, so holes are outside; a point on
        /// an edge is inside.
        /// </summary>
        private bool Contains(XYZ point)
        {
            UV p = ToUV(point);
            bool inside = false;
            foreach (List<XYZ> loop in loops)
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    UV a = ToUV(loop[i]);
                    UV b = ToUV(loop[(i + 1) % loop.Count]);
                    if (Line.CreateBound(loop[i], loop[(i + 1) % loop.Count]).Project(point).Distance < Tolerance)
                    {
                        return true;
                    }
                    if ((a.V > p.V) != (b.V > p.V) && p.U < a.U + (p.V - a.V) * (b.U - a.U) / (b.V - a.V))
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        private static XYZ NewellArea(List<XYZ> loop) =>
            loop.Select((point, i) => point.CrossProduct(loop[(i + 1) % loop.Count])).Aggregate(XYZ.Zero, (sum, v) => sum + v) * 0.5;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ start;
        private readonly XYZ end;

        private Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < Tolerance)
            {
                throw new ArgumentException("The two end points of a line are too close to each other.");
            }
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction => (end - start).Normalize();

        public override XYZ GetEndPoint(int index) =>
            index == 0 ? start : index == 1 ? end : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// The nearest point of the bounded line.
        /// </summary>
        public IntersectionResult Project(XYZ point)
        {
            XYZ along = end - start;
            double parameter = Math.Max(0, Math.Min(1, (point - start).DotProduct(along) / along.DotProduct(along)));
            XYZ nearest = start + along * parameter;
            return new IntersectionResult(nearest, null, point.DistanceTo(nearest));
        }

        /// <summary>
        /// Overlap, with the crossing point, when the two bounded lines cross; Disjoint when they
        /// miss each other or run parallel.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            XYZ otherStart = curve.GetEndPoint(0);
            XYZ along = end - start;
            XYZ otherAlong = curve.GetEndPoint(1) - otherStart;
            XYZ normal = along.CrossProduct(otherAlong);
            double denominator = normal.DotProduct(normal);
            if (denominator < Tolerance * Tolerance * along.DotProduct(along) * otherAlong.DotProduct(otherAlong))
            {
                return SetComparisonResult.Disjoint;
            }
            XYZ between = otherStart - start;
            double parameter = between.CrossProduct(otherAlong).DotProduct(normal) / denominator;
            double otherParameter = between.CrossProduct(along).DotProduct(normal) / denominator;
            XYZ point = start + along * parameter;
            bool within = parameter >= -Tolerance && parameter <= 1 + Tolerance && otherParameter >= -Tolerance && otherParameter <= 1 + Tolerance;
            if (!within || point.DistanceTo(otherStart + otherAlong * otherParameter) > Tolerance)
            {
                return SetComparisonResult.Disjoint;
            }
            resultArray = new IntersectionResultArray { new IntersectionResult(point, null, 0) };
            return SetComparisonResult.Overlap;
        }
    }
}
