// A plain stand-in for the references, the ray and the dimensions of the Revit API (RevitAPI.dll), written from
// this add-in's calls: it is not Revit. A reference stands for a plane, and a dimension measures where its line
// meets those planes. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FindReferenceTarget { Face }
    public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_SURFACE }

    public class Reference
    {
        readonly Element element;

        public Reference(Element element) : this(element, -1, null) { }
        internal Reference(Element element, int faceIndex, XYZ globalPoint)
        {
            this.element = element;
            FaceIndex = faceIndex;
            GlobalPoint = globalPoint;
        }
        internal int FaceIndex { get; }   // -1: the whole element
        public ElementId ElementId => element.Id;
        public ElementReferenceType ElementReferenceType =>
            FaceIndex < 0 ? ElementReferenceType.REFERENCE_TYPE_NONE : ElementReferenceType.REFERENCE_TYPE_SURFACE;
        public XYZ GlobalPoint { get; }
        /// <summary>
        /// The document is ignored and the string is the element id plus a face index; Revit builds
        /// its stable representation from unique ids instead.
        /// </summary>
        public string ConvertToStableRepresentation(Document document) => ElementId.IntegerValue + (FaceIndex < 0 ? "" : ":" + FaceIndex);
        public static Reference ParseFromStableRepresentation(Document document, string representation)
        {
            string[] parts = representation.Split(':');
            Element element = document.GetElement(new ElementId(int.Parse(parts[0])))
                ?? throw new ArgumentException("The reference's element is not in the document.");
            return new Reference(element, parts.Length > 1 ? int.Parse(parts[1]) : -1, null);
        }
        /// <summary>The plane that the reference stands for: its face's, or a grid's own.</summary>
        internal Face Plane => FaceIndex < 0 ? ((Grid)element).Plane : element.GetFaces()[FaceIndex];
    }

    public class ReferenceArray : IEnumerable<Reference>
    {
        readonly List<Reference> references = new List<Reference>();

        public void Append(Reference reference) => references.Add(reference);
        public int Size => references.Count;
        public IEnumerator<Reference> GetEnumerator() => references.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ReferenceWithContext
    {
        readonly Reference reference;

        internal ReferenceWithContext(Reference reference, double proximity) { this.reference = reference; Proximity = proximity; }
        public double Proximity { get; }
        public Reference GetReference() => reference;
    }

    public class ReferenceIntersector
    {
        readonly ICollection<ElementId> elementIds;
        readonly View3D view;

        /// <summary>
        /// In this stub the target is ignored and the view serves only to reach the document, so
        /// hidden elements and section boxes make no difference; Revit's intersector finds only
        /// geometry shown in the given 3D view.
        /// </summary>
        public ReferenceIntersector(ICollection<ElementId> elementIds, FindReferenceTarget target, View3D view)
        {
            this.elementIds = elementIds;
            this.view = view;
        }
        /// <summary>Every face of the listed elements that the ray meets at or ahead of its origin, unsorted.</summary>
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            direction = direction.Normalize();
            List<ReferenceWithContext> found = new List<ReferenceWithContext>();
            foreach (ElementId id in elementIds)
            {
                Element element = view.Document.GetElement(id);
                Face[] faces = element?.GetFaces() ?? new Face[0];
                for (int i = 0; i < faces.Length; i++)
                {
                    if (Math.Abs(direction.DotProduct(faces[i].Normal)) < 1e-9) continue;
                    double proximity = faces[i].Along(origin, direction);
                    XYZ point = origin + direction * proximity;
                    if (proximity >= -1e-9 && faces[i].Holds(point))
                        found.Add(new ReferenceWithContext(new Reference(element, i, point), proximity));
                }
            }
            return found;
        }
    }

    public class DimensionSegment
    {
        readonly Dimension dimension;
        XYZ textPosition;

        internal DimensionSegment(Dimension dimension, double value, XYZ origin)
        {
            this.dimension = dimension;
            Value = value;
            Origin = textPosition = origin;
        }
        public double? Value { get; }
        public XYZ Origin { get; }
        public XYZ TextPosition { get => textPosition; set => dimension.Change(ref textPosition, value); }
    }

    public class DimensionSegmentArray : IEnumerable<DimensionSegment>
    {
        internal readonly List<DimensionSegment> Segments = new List<DimensionSegment>();

        public int Size => Segments.Count;
        public DimensionSegment this[int index] => Segments[index];
        public IEnumerator<DimensionSegment> GetEnumerator() => Segments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Measures its references in the order given. With two references it holds the value and the text
    /// itself and has no segments; with more it has one segment between each two.
    /// </summary>
    public class Dimension : Element
    {
        XYZ textPosition;

        internal Dimension(Document document, View view, Line line, ReferenceArray references) : base(document)
        {
            Category = BuiltInCategory.OST_Dimensions;
            OwnerViewId = view.Id;
            Curve = line;
            References = references;
            Measure();
        }
        public Curve Curve { get; }
        public ReferenceArray References { get; private set; }
        public DimensionSegmentArray Segments { get; private set; }
        public double? Value { get; private set; }
        public XYZ TextPosition
        {
            get => textPosition;
            set
            {
                if (Segments.Size > 0) throw new InvalidOperationException("The dimension has segments: set the text position of a segment.");
                Change(ref textPosition, value);
            }
        }

        void Measure()
        {
            Line line = (Line)Curve;
            double[] at = References.Select(r => r.Plane.Along(line.Origin, line.Direction)).ToArray();
            List<DimensionSegment> segments = new List<DimensionSegment>();
            for (int i = 0; i + 1 < at.Length; i++)
                segments.Add(new DimensionSegment(this, Math.Abs(at[i + 1] - at[i]), line.Origin + line.Direction * ((at[i] + at[i + 1]) / 2)));
            Segments = new DimensionSegmentArray();
            Value = null;
            if (segments.Count == 1)
            {
                Value = segments[0].Value;
                textPosition = segments[0].Origin;
            }
            else Segments.Segments.AddRange(segments);
        }
        internal void DropReferencesTo(ElementId id)
        {
            ReferenceArray left = new ReferenceArray();
            foreach (Reference reference in References.Where(r => r.ElementId != id)) left.Append(reference);
            References = left;
            if (left.Size < 2) Document.Delete(Id);
            else Measure();
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        readonly DB.Document document;

        internal Document(DB.Document document) { this.document = document; }

        /// <summary>A line-based detail component drawn in the view.</summary>
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View view) =>
            document.Add(new FamilyInstance(document, symbol, line, view));

        /// <summary>
        /// No check is made here on the references or the line, unlike Revit, which throws when it
        /// cannot build a dimension from them.
        /// </summary>
        public Dimension NewDimension(View view, Line line, ReferenceArray references)
        {
            ReferenceArray copy = new ReferenceArray();
            foreach (Reference reference in references) copy.Append(reference);
            return document.Add(new Dimension(document, view, line, copy));
        }
    }
}
