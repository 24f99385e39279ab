// Stand-in for Revit's API (Autodesk.Revit.DB collectors, filters and worksets): Revit is the host and cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Each Of... and Where... call narrows this collector itself and returns it; enumeration walks
    /// the document's elements as they are then.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> conditions = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            // A null document is stored unchecked in this stub and fails only at enumeration;
            // Revit's constructor throws ArgumentNullException for it.
            this.document = document;
        }

        /// <summary>
        /// Elements of the class or of any class derived from it.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Narrow(type.IsInstanceOfType);

        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId((int)category));

        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Narrow(element => element.Category?.Id == categoryId);

        public FilteredElementCollector WhereElementIsElementType() => Narrow(element => element is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Narrow(element => !(element is ElementType));

        public FilteredElementCollector WherePasses(ElementFilter filter) => Narrow(filter.PassesFilter);

        public IList<Element> ToElements() => this.ToList();

        public ICollection<ElementId> ToElementIds() => this.Select(element => element.Id).ToList();

        public Element FirstElement() => this.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() =>
            document.Elements.Where(element => conditions.All(condition => condition(element))).ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Narrow(Func<Element, bool> condition)
        {
            conditions.Add(condition);
            return this;
        }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            this.filters = filters.ToList();
        }

        public override bool PassesFilter(Element element) => filters.Any(filter => filter.PassesFilter(element));
    }

    public class CurveElementFilter : ElementFilter
    {
        private readonly CurveElementType curveElementType;

        public CurveElementFilter(CurveElementType curveElementType)
        {
            this.curveElementType = curveElementType;
        }

        public override bool PassesFilter(Element element) =>
            element is CurveElement curve && curve.CurveElementType == curveElementType;
    }

    public enum WorksetKind
    {
        UserWorkset
    }

    public class WorksetId
    {
        /// <summary>
        /// This constructor is internal in this stub, whereas Revit's WorksetId has a public
        /// constructor taking an integer.
        /// </summary>
        internal WorksetId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is WorksetId other && other.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;
    }

    public class Workset
    {
        private Workset(WorksetId id, string name, WorksetKind kind)
        {
            Id = id;
            Name = name;
            Kind = kind;
        }

        public WorksetId Id { get; }
        public string Name { get; }
        public WorksetKind Kind { get; }

        /// <summary>
        /// Adds a user workset to the document; names are unique.
        /// </summary>
        public static Workset Create(Document document, string name)
        {
            // This stub adds the workset without checking for an open transaction, unlike Revit,
            // whose Workset.Create must run inside one.
            if (document.Worksets.Any(workset => workset.Name == name))
            {
                throw new ArgumentException("The workset " + name + " already exists.");
            }
            Workset created = new Workset(new WorksetId(document.Worksets.Count + 1), name, WorksetKind.UserWorkset);
            document.Worksets.Add(created);
            return created;
        }
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private readonly Document document;
        private readonly List<WorksetKind> kinds = new List<WorksetKind>();

        public FilteredWorksetCollector(Document document)
        {
            this.document = document;
        }

        public FilteredWorksetCollector OfKind(WorksetKind worksetKind)
        {
            kinds.Add(worksetKind);
            return this;
        }

        public IEnumerator<Workset> GetEnumerator() =>
            document.Worksets.Where(workset => kinds.All(kind => workset.Kind == kind)).ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
