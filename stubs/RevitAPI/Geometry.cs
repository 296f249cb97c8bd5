// Stand-in for the Revit API (geometry): a plain replacement written from FenraNex's calls, since
// Revit cannot run on these machines. Vector, transform and triangulation math is real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        private const double Tolerance = 1e-9;

        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero { get { return new XYZ(0, 0, 0); } }
        public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
        public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
        public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
        public static XYZ operator *(XYZ a, double s) { return new XYZ(a.X * s, a.Y * s, a.Z * s); }
        public static XYZ operator *(double s, XYZ a) { return a * s; }
        public static XYZ operator /(XYZ a, double s) { return new XYZ(a.X / s, a.Y / s, a.Z / s); }

        public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
        public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
        public double GetLength() { return Math.Sqrt(DotProduct(this)); }
        public double DistanceTo(XYZ o) { return (this - o).GetLength(); }

        /// <summary>A zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double length = GetLength();
            return length < Tolerance ? Zero : this / length;
        }

        /// <summary>The unsigned angle, 0 to pi.</summary>
        public double AngleTo(XYZ o) { return Math.Atan2(CrossProduct(o).GetLength(), DotProduct(o)); }

        public bool IsAlmostEqualTo(XYZ o) { return DistanceTo(o) < Tolerance; }

        public override string ToString() { return string.Format("({0}, {1}, {2})", X, Y, Z); }
    }

    /// <summary>An affine transform: the basis vectors are the matrix columns.</summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform() { }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        /// <summary>A new instance on every get, as callers set Origin on it.</summary>
        public static Transform Identity
        {
            get { return new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ }; }
        }

        /// <summary>Rotation by angle (radians, right hand) about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            XYZ k = axis.Normalize();
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            Func<XYZ, XYZ> rotate = v => v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1 - cos));
            return new Transform { Origin = XYZ.Zero, BasisX = rotate(XYZ.BasisX), BasisY = rotate(XYZ.BasisY), BasisZ = rotate(XYZ.BasisZ) };
        }

        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

        /// <summary>this * right: right is applied first.</summary>
        public Transform Multiply(Transform right)
        {
            return new Transform
            {
                Origin = OfPoint(right.Origin),
                BasisX = OfVector(right.BasisX),
                BasisY = OfVector(right.BasisY),
                BasisZ = OfVector(right.BasisZ)
            };
        }

        public Transform Inverse
        {
            get
            {
                // Rows of the inverse 3x3 are the cross products of the columns over the determinant.
                double det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
                var inverse = new Transform
                {
                    Origin = XYZ.Zero,
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z)
                };
                inverse.Origin = -inverse.OfVector(Origin);
                return inverse;
            }
        }

        public bool IsIdentity
        {
            get
            {
                return Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX)
                    && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
            }
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }
    }

    public class Plane
    {
        public XYZ Normal { get; set; }
        public XYZ Origin { get; set; }
    }

    public abstract class Curve : GeometryObject { }

    /// <summary>
    /// Made here with a public constructor, where Revit has none and makes bound lines through
    /// Line.CreateBound.
    /// </summary>
    public class Line : Curve
    {
        /// <summary>A bound line from start to end; Direction is the unit vector.</summary>
        public Line(XYZ start, XYZ end) { Origin = start; Direction = (end - start).Normalize(); }
        public XYZ Origin { get; }
        public XYZ Direction { get; }
        internal override IEnumerable<XYZ> Points() { return new[] { Origin }; }
    }

    /// <summary>
    /// A struct here, where Revit's Color is a class, so this one is copied by value and a default
    /// Color is black with every channel 0 rather than null.
    /// </summary>
    public struct Color
    {
        public Color(byte red, byte green, byte blue) : this() { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public View View { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// Settable here, where Revit's GeometryObject.GraphicsStyleId can only be read.
        /// </summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Every vertex of the object, in its own coordinates.</summary>
        internal abstract IEnumerable<XYZ> Points();

        internal virtual IEnumerable<ElementId> MaterialIds() { return Enumerable.Empty<ElementId>(); }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
        public Material MaterialElement { get; set; }
        public IEnumerator<GeometryObject> GetEnumerator() { return _objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        internal override IEnumerable<XYZ> Points() { return _objects.SelectMany(o => o.Points()); }
        internal override IEnumerable<ElementId> MaterialIds() { return _objects.SelectMany(o => o.MaterialIds()); }
    }

    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform) { SymbolGeometry = symbolGeometry; Transform = transform; }
        public GeometryElement SymbolGeometry { get; }
        public Transform Transform { get; }
        internal override IEnumerable<XYZ> Points() { return SymbolGeometry.Points().Select(Transform.OfPoint); }
        internal override IEnumerable<ElementId> MaterialIds() { return SymbolGeometry.MaterialIds(); }
    }

    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }
        public FaceArray Faces { get; }
        internal override IEnumerable<XYZ> Points() { return Faces.SelectMany(f => f.Points()); }
        internal override IEnumerable<ElementId> MaterialIds() { return Faces.SelectMany(f => f.MaterialIds()); }
    }

    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> _faces;
        public FaceArray(IEnumerable<Face> faces) { _faces = faces.ToList(); }
        public int Size { get { return _faces.Count; } }
        public IEnumerator<Face> GetEnumerator() { return _faces.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A planar convex face given by its outline.</summary>
    public class Face : GeometryObject
    {
        private readonly List<XYZ> _outline;
        public Face(IEnumerable<XYZ> outline, ElementId materialElementId) { _outline = outline.ToList(); MaterialElementId = materialElementId; }
        public ElementId MaterialElementId { get; }

        /// <summary>Fans the outline into triangles.</summary>
        public Mesh Triangulate()
        {
            var indices = new List<int>();
            for (int i = 1; i + 1 < _outline.Count; i++)
            {
                indices.AddRange(new[] { 0, i, i + 1 });
            }
            return new Mesh(_outline, indices, MaterialElementId);
        }

        internal override IEnumerable<XYZ> Points() { return _outline; }
        internal override IEnumerable<ElementId> MaterialIds() { return new[] { MaterialElementId }; }
    }

    public class Mesh : GeometryObject
    {
        private readonly List<int> _indices;
        public Mesh(IEnumerable<XYZ> vertices, IEnumerable<int> triangleIndices, ElementId materialElementId)
        {
            Vertices = vertices.ToList(); _indices = triangleIndices.ToList(); MaterialElementId = materialElementId;
        }
        public IList<XYZ> Vertices { get; }
        public ElementId MaterialElementId { get; }
        public int NumTriangles { get { return _indices.Count / 3; } }
        public MeshTriangle get_Triangle(int index)
        {
            return new MeshTriangle(Vertices[_indices[3 * index]], Vertices[_indices[3 * index + 1]], Vertices[_indices[3 * index + 2]]);
        }
        internal override IEnumerable<XYZ> Points() { return Vertices; }
        internal override IEnumerable<ElementId> MaterialIds() { return new[] { MaterialElementId }; }
    }

    public class MeshTriangle
    {
        private readonly XYZ[] _vertices;
        public MeshTriangle(XYZ a, XYZ b, XYZ c) { _vertices = new[] { a, b, c }; }
        public XYZ get_Vertex(int index) { return _vertices[index]; }
    }
}
