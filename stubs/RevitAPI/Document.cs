// A plain stand-in for the document and element part of the Revit API (RevitAPI.dll), written from this add-in's
// calls: it is not Revit. It keeps a small model in memory and refuses what Revit refuses. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Walls, OST_Grids, OST_DetailComponents, OST_Dimensions }
    public enum ViewFamily { FloorPlan, ThreeDimensional }
    public enum ViewDetailLevel { Fine }
    public enum DisplayStyle { Realistic }
    public enum TemporaryViewMode { TemporaryHideIsolate }
    public enum PlanViewPlane { TopClipPlane }
    public enum WallKind { Basic, Curtain }
    public enum DisplayUnitType { DUT_MILLIMETERS }
    public enum UnitType { UT_Length }

    /// <summary>
    /// An empty class in this stub, unlike Revit's ElementSet, which is a collection with members
    /// such as Insert and Size.
    /// </summary>
    public class ElementSet { }

    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal Transaction OpenTransaction;
        int lastId;

        public Document() { Create = new Creation.Document(this); }
        public View ActiveView { get; internal set; }
        public Creation.Document Create { get; }
        public Element GetElement(ElementId id) => Elements.FirstOrDefault(e => e.Id == id);
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);
        /// <summary>
        /// Does nothing in this stub; Revit brings the model's geometry up to date after changes.
        /// </summary>
        public void Regenerate() { }

        /// <summary>The element leaves the model; dimensions lose their references to it and are measured again.</summary>
        public void Delete(ElementId id)
        {
            // Returns nothing in this stub, unlike Revit's Delete, which returns the ids of every
            // element it removed.
            CheckModifiable();
            Element element = GetElement(id) ?? throw new ArgumentException("The element is not in the document.");
            element.IsValidObject = false;
            Elements.Remove(element);
            foreach (Dimension dimension in Elements.OfType<Dimension>().Where(d => d.References.Any(r => r.ElementId == id)).ToList())
                dimension.DropReferencesTo(id);
        }

        internal void CheckModifiable()
        {
            if (OpenTransaction == null) throw new InvalidOperationException("Modification of the document is forbidden: no transaction is open.");
        }
        internal T Add<T>(T element) where T : Element
        {
            CheckModifiable();
            element.Id = new ElementId(++lastId);
            Elements.Add(element);
            return element;
        }
    }

    public class Transaction : IDisposable
    {
        readonly Document document;

        /// <summary>
        /// The name is ignored in this stub; Revit shows it as the undo entry for the transaction.
        /// </summary>
        public Transaction(Document document, string name) { this.document = document; }
        public void Start()
        {
            if (document.OpenTransaction != null) throw new InvalidOperationException("Another transaction is open on the document.");
            document.OpenTransaction = this;
        }
        public void Commit() => Close();
        /// <summary>
        /// Only closes the transaction, so every change made since Start remains; Revit discards
        /// them.
        /// </summary>
        public void RollBack() => Close();
        /// <summary>
        /// Likewise keeps the changes of a started transaction that was never committed, where
        /// Revit rolls them back.
        /// </summary>
        public void Dispose() { if (document.OpenTransaction == this) Close(); }
        void Close()
        {
            if (document.OpenTransaction != this) throw new InvalidOperationException("The transaction has not been started.");
            document.OpenTransaction = null;
        }
    }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static bool operator ==(ElementId a, ElementId b) => a?.IntegerValue == b?.IntegerValue;
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class Element
    {
        readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        string name;
        internal BuiltInCategory? Category;
        internal ElementId OwnerViewId;   // the view that a view-specific element is drawn in

        internal Element(Document document) { Document = document; }
        public ElementId Id { get; internal set; }
        public Document Document { get; }
        public string Name { get => name; set => Change(ref name, value); }
        public bool IsValidObject { get; internal set; } = true;
        public Location Location { get; internal set; }
        public virtual ElementId GetTypeId() => new ElementId(-1);
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;
        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.Guid, out Entity entity) ? entity : null;
        public void SetEntity(Entity entity)
        {
            Document.CheckModifiable();
            entities[entity.Schema.Guid] = entity;
        }
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => GetFaces()[reference.FaceIndex];
        internal virtual Face[] GetFaces() => new Face[0];
        internal void Change<T>(ref T field, T value)
        {
            Document.CheckModifiable();
            field = value;
        }
    }

    public class Location { }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document) : base(document) { }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, string familyName, string name, BuiltInCategory category) : base(document)
        {
            FamilyName = familyName;
            Category = category;
            Name = name;
            document.Add(this);
        }
        public string FamilyName { get; }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(Document document, ViewFamily viewFamily) : base(document)
        {
            ViewFamily = viewFamily;
            document.Add(this);
        }
        public ViewFamily ViewFamily { get; }
    }

    public class WallType : ElementType
    {
        public WallType(Document document, string name, double width, WallKind kind) : base(document)
        {
            Width = width;
            Kind = kind;
            Name = name;
            document.Add(this);
        }
        public WallKind Kind { get; }
        public double Width { get; }
    }

    public class Level : Element
    {
        Level(Document document) : base(document) { }
        public double Elevation { get; private set; }
        public static Level Create(Document document, double elevation) => document.Add(new Level(document) { Elevation = elevation });
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, FamilySymbol symbol, Line line, View view) : base(document)
        {
            Symbol = symbol;
            Category = symbol.Category;
            OwnerViewId = view.Id;
            Location = new LocationCurve(line);
        }
        internal FamilySymbol Symbol { get; }
        public XYZ FacingOrientation => XYZ.BasisZ.CrossProduct(((Line)((LocationCurve)Location).Curve).Direction);
        public override ElementId GetTypeId() => Symbol.Id;
    }

    /// <summary>A straight wall: a box around its location line, the type's width across, from its base up by its height.</summary>
    public class Wall : Element
    {
        double bottom, height;

        Wall(Document document) : base(document) { Category = BuiltInCategory.OST_Walls; }
        /// <summary>
        /// flip and structural are ignored in this stub; Revit uses them for the wall's orientation
        /// and its structural usage.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural) =>
            document.Add(new Wall(document)
            {
                Location = new LocationCurve(curve),
                WallType = (WallType)document.GetElement(wallTypeId),
                bottom = ((Level)document.GetElement(levelId)).Elevation + offset,
                height = height,
            });
        public WallType WallType { get; private set; }
        public double Width => WallType.Width;

        /// <summary>The two sides, then the start and the end.</summary>
        internal override Face[] GetFaces()
        {
            Line line = (Line)((LocationCurve)Location).Curve;
            XYZ along = line.Direction, side = XYZ.BasisZ.CrossProduct(along);
            XYZ middle = (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;
            middle = new XYZ(middle.X, middle.Y, bottom + height / 2);
            double halfLength = line.Length / 2, halfWidth = Width / 2, halfHeight = height / 2;
            return new[]
            {
                new Face(middle + side * halfWidth, side, halfLength, halfHeight),
                new Face(middle - side * halfWidth, side.Negate(), halfLength, halfHeight),
                new Face(middle - along * halfLength, along.Negate(), halfWidth, halfHeight),
                new Face(middle + along * halfLength, along, halfWidth, halfHeight),
            };
        }
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            Line line = (Line)((LocationCurve)Location).Curve;
            XYZ side = XYZ.BasisZ.CrossProduct(line.Direction) * (Width / 2);
            XYZ[] corners = { line.GetEndPoint(0) + side, line.GetEndPoint(0) - side, line.GetEndPoint(1) + side, line.GetEndPoint(1) - side };
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), bottom),
                Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), bottom + height),
            };
        }
    }

    public class Grid : Element
    {
        Grid(Document document) : base(document) { Category = BuiltInCategory.OST_Grids; }
        public static Grid Create(Document document, Line line) => document.Add(new Grid(document) { Curve = line });
        public Curve Curve { get; private set; }

        /// <summary>The grid's vertical plane, which a reference to the whole grid stands for.</summary>
        internal Face Plane
        {
            get
            {
                Line line = (Line)Curve;
                return new Face(line.Origin, line.Direction.CrossProduct(XYZ.BasisZ), double.PositiveInfinity, double.PositiveInfinity);
            }
        }
    }

    public class View : Element
    {
        ViewDetailLevel detailLevel;
        DisplayStyle displayStyle;
        bool cropBoxActive;
        List<ElementId> isolated;

        internal View(Document document) : base(document) { }
        public ViewDetailLevel DetailLevel { get => detailLevel; set => Change(ref detailLevel, value); }
        public DisplayStyle DisplayStyle { get => displayStyle; set => Change(ref displayStyle, value); }
        public bool CropBoxActive { get => cropBoxActive; set => Change(ref cropBoxActive, value); }
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) => Change(ref isolated, elementIds.ToList());
        public bool IsTemporaryHideIsolateActive() => isolated != null;
        /// <summary>
        /// The mode argument is ignored; any call ends the isolation.
        /// </summary>
        public void DisableTemporaryViewMode(TemporaryViewMode mode) => Change(ref isolated, null);
    }

    public class ViewPlan : View
    {
        ElementId levelId;

        ViewPlan(Document document) : base(document) { }
        /// <summary>
        /// The view family type is ignored in this stub, while Revit gives the new view that type
        /// and throws for a type that is not a plan type.
        /// </summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId) =>
            document.Add(new ViewPlan(document) { levelId = levelId });
        public PlanViewRange GetViewRange() => new PlanViewRange(levelId);
    }

    public class PlanViewRange
    {
        readonly ElementId levelId;

        internal PlanViewRange(ElementId levelId) { this.levelId = levelId; }
        public ElementId GetLevelId(PlanViewPlane plane) => levelId;
        /// <summary>
        /// A fixed value for any plane in this stub, and GetLevelId above likewise ignores the
        /// plane; Revit returns what the view's range sets for the plane asked.
        /// </summary>
        public double GetOffset(PlanViewPlane plane) => 7.5;   // TopClipPlane, in feet above the level
    }

    public class View3D : View
    {
        bool sectionBoxActive;

        View3D(Document document) : base(document) { }
        public bool IsSectionBoxActive { get => sectionBoxActive; set => Change(ref sectionBoxActive, value); }
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if ((document.GetElement(viewFamilyTypeId) as ViewFamilyType)?.ViewFamily != ViewFamily.ThreeDimensional)
                throw new ArgumentException("The view family type is not three-dimensional.");
            return document.Add(new View3D(document));
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;

        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory category;

        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }
        internal override bool Passes(Element element) => element.Category == category;
    }

    /// <summary>Each call narrows the same collector, as in Revit.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        List<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }
        /// <summary>What is drawn in the view and the model's elements; never views or element types.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            // Keeps all model elements and the elements owned by this view whether or not they are
            // shown, unlike Revit, whose view collector keeps only elements visible in the view.
            elements = document.Elements.Where(e => !(e is View) && !(e is ElementType) && (e.OwnerViewId == null || e.OwnerViewId == viewId)).ToList();
        }
        FilteredElementCollector Narrow(Func<Element, bool> keep)
        {
            elements = elements.Where(keep).ToList();
            return this;
        }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Narrow(filter.Passes);
        public FilteredElementCollector WhereElementIsElementType() => Narrow(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Narrow(e => !(e is ElementType));
        public IList<Element> ToElements() => elements.ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
