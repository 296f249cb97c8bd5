// Stand-in for the Revit API (documents, collectors, project location): a plain replacement
// written from FenraNex's calls, since Revit cannot run on these machines. A document holds its
// elements and the collector really filters them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly Dictionary<ElementId, Element> _elements = new Dictionary<ElementId, Element>();
        private int _nextId = 1000;

        public Document(string title, string pathName, bool isFamilyDocument)
        {
            Title = title; PathName = pathName; IsFamilyDocument = isFamilyDocument;
        }

        public string Title { get; }
        public string PathName { get; }
        public bool IsFamilyDocument { get; }
        public View ActiveView { get; set; }
        public DocumentSettings Settings { get; } = new DocumentSettings();
        public ProjectLocationSet ProjectLocations { get; } = new ProjectLocationSet();
        public ProjectLocation ActiveProjectLocation { get; set; }

        internal IEnumerable<Element> Elements { get { return _elements.Values; } }

        /// <summary>Gives the element the next id and makes it part of this document.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements.Add(element.Id, element);
            return element;
        }

        public Element GetElement(ElementId id)
        {
            Element element;
            return id != null && _elements.TryGetValue(id, out element) ? element : null;
        }

        public Document EditFamily(Family family)
        {
            // Always throws here, unlike Revit, where EditFamily opens the family's own document
            // for editing.
            throw new NotSupportedException("The stand-in holds no family documents.");
        }

        /// <summary>
        /// Ignores saveModified, closes nothing and returns true; in Revit, Close closes the
        /// document and saves changes first when saveModified is true.
        /// </summary>
        public bool Close(bool saveModified) { return true; }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        internal override bool Passes(Element element) { return _type.IsInstanceOfType(element); }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory _category;
        public ElementCategoryFilter(BuiltInCategory category) { _category = category; }
        internal override bool Passes(Element element)
        {
            return element.Category != null && element.Category.Id.IntegerValue == (int)_category;
        }
    }

    /// <summary>Filters are applied on each enumeration, so it can be enumerated more than once.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly IEnumerable<Element> _source;
        private readonly List<Func<Element, bool>> _conditions = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _source = document.Elements; }

        /// <summary>The elements visible in the view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            View view = (View)document.GetElement(viewId);
            _source = document.Elements.Where(e => !e.IsHidden(view) && (e.Category == null || e.Category.get_Visible(view)));
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _source = elementIds.Select(document.GetElement).Where(e => e != null);
        }

        private FilteredElementCollector Where(Func<Element, bool> condition)
        {
            _conditions.Add(condition);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }
        public FilteredElementCollector WherePasses(ElementFilter filter) { return Where(filter.Passes); }
        public FilteredElementCollector WhereElementIsNotElementType() { return Where(e => !(e is ElementType)); }
        public FilteredElementCollector WhereElementIsViewIndependent() { return Where(e => !e.ViewSpecific); }

        public IList<Element> ToElements() { return this.ToList(); }

        public IEnumerator<Element> GetEnumerator()
        {
            // With no condition added, every source element is returned here, unlike Revit, which
            // throws when a collector with no filter applied is enumerated.
            return _source.Where(e => _conditions.All(c => c(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ElementSet : List<Element> { }

    public class ProjectLocationSet : List<ProjectLocation>
    {
        public int Size { get { return Count; } }
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle;
        }
        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
        public double Angle { get; }
    }

    public class SiteLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double TimeZone { get; set; }
    }

    public class ProjectLocation : Element
    {
        /// <summary>The shared position of the internal origin.</summary>
        public ProjectPosition Position { get; set; }
        public SiteLocation SiteLocation { get; set; }

        /// <summary>The shared position of a point: the origin's, moved by the point turned by Angle.</summary>
        public ProjectPosition GetProjectPosition(XYZ point)
        {
            if (Position == null)
            {
                return null;
            }
            XYZ turned = Transform.CreateRotation(XYZ.BasisZ, Position.Angle).OfVector(point);
            return new ProjectPosition(Position.EastWest + turned.X, Position.NorthSouth + turned.Y, Position.Elevation + point.Z, Position.Angle);
        }

        public SiteLocation GetSiteLocation() { return SiteLocation; }
    }
}
