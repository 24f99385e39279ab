// Stand-in for Revit's API (Autodesk.Revit.DB views and view filters): Revit is the host and cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// View, filter and view-type classes whose state lives in plain lists and dictionaries on each
    /// View; ViewFamily has only ThreeDimensional and ViewDetailLevel has no Medium, unlike Revit's
    /// enums.
    /// </summary>
    public enum ViewType
    {
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        DraftingView = 10,
        Legend = 11,
        EngineeringPlan = 115,
        AreaPlan = 116,
        Section = 117,
        Walkthrough = 124,
        Rendering = 125
    }

    public enum ViewFamily
    {
        ThreeDimensional
    }

    public enum ViewDetailLevel
    {
        Coarse,
        Fine
    }

    public enum WorksetVisibility
    {
        Visible,
        Hidden
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(string name, ViewFamily viewFamily)
        {
            Name = name;
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }
    }

    public abstract class FilterElement : Element
    {
        protected FilterElement(string name)
        {
            Name = name;
        }
    }

    public class ParameterFilterElement : FilterElement
    {
        public ParameterFilterElement(string name) : base(name)
        {
        }
    }

    public class SelectionFilterElement : FilterElement
    {
        public SelectionFilterElement(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Carries no settings in this stub, unlike Revit's, which holds line, pattern, colour and
    /// transparency overrides; a filter gets a new empty one when it is added.
    /// </summary>
    public class OverrideGraphicSettings
    {
    }

    /// <summary>
    /// A view with its filters (in the order they were added, each with overrides and visibility),
    /// its detail level and its workset visibility.
    /// </summary>
    public class View : Element
    {
        private readonly List<ElementId> filters = new List<ElementId>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> filterOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, bool> filterVisibility = new Dictionary<ElementId, bool>();
        private readonly Dictionary<WorksetId, WorksetVisibility> worksetVisibility = new Dictionary<WorksetId, WorksetVisibility>();

        public View(ViewType viewType, string name, bool isTemplate = false)
        {
            ViewType = viewType;
            Name = name;
            IsTemplate = isTemplate;
        }

        public ViewType ViewType { get; }
        public bool IsTemplate { get; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;

        /// <summary>
        /// Unique among the model's views of the same type.
        /// </summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && new FilteredElementCollector(Document).OfClass(typeof(View)).Cast<View>().Any(view => view != this && view.ViewType == ViewType && view.Name == value))
                {
                    throw new ArgumentException("The name " + value + " is already in use.");
                }
                base.Name = value;
            }
        }

        /// <summary>
        /// False for rendered images, which take no visibility or graphics overrides.
        /// </summary>
        public bool AreGraphicsOverridesAllowed() => ViewType != ViewType.Rendering;

        public IList<ElementId> GetFilters() => filters.ToList();

        /// <summary>
        /// Applies a filter element, visible and with empty overrides; it may be applied once.
        /// </summary>
        public void AddFilter(ElementId filterElementId)
        {
            if (!(Document.GetElement(filterElementId) is FilterElement))
            {
                throw new ArgumentException("The element " + filterElementId + " is not a filter.");
            }
            if (filters.Contains(filterElementId))
            {
                throw new ArgumentException("The filter " + filterElementId + " is already applied to the view.");
            }
            filters.Add(filterElementId);
            filterOverrides[filterElementId] = new OverrideGraphicSettings();
            filterVisibility[filterElementId] = true;
        }

        public void RemoveFilter(ElementId filterElementId)
        {
            filters.Remove(Applied(filterElementId));
            filterOverrides.Remove(filterElementId);
            filterVisibility.Remove(filterElementId);
        }

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) => filterOverrides[Applied(filterElementId)];

        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings settings) => filterOverrides[Applied(filterElementId)] = settings;

        public bool GetFilterVisibility(ElementId filterElementId) => filterVisibility[Applied(filterElementId)];

        public void SetFilterVisibility(ElementId filterElementId, bool visibility) => filterVisibility[Applied(filterElementId)] = visibility;

        /// <summary>
        /// A workset that was never set gives Visible here; Revit's enum also has UseGlobalSetting,
        /// which Revit reports for a view that keeps the global setting.
        /// </summary>
        public WorksetVisibility GetWorksetVisibility(WorksetId worksetId) =>
            worksetVisibility.TryGetValue(worksetId, out WorksetVisibility visibility) ? visibility : WorksetVisibility.Visible;

        public void SetWorksetVisibility(WorksetId worksetId, WorksetVisibility visible) => worksetVisibility[worksetId] = visible;

        private ElementId Applied(ElementId filterElementId) =>
            filters.Contains(filterElementId) ? filterElementId : throw new ArgumentException("The filter " + filterElementId + " is not applied to the view.");
    }

    public class View3D : View
    {
        private View3D(string name) : base(ViewType.ThreeD, name)
        {
        }

        /// <summary>
        /// Adds a new isometric view of a three-dimensional view family type, named "3D View n".
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            document.CheckModifiable();
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
            {
                throw new ArgumentException("The element " + viewFamilyTypeId + " is not a three-dimensional view family type.");
            }
            List<string> names = new FilteredElementCollector(document).OfClass(typeof(View3D)).Select(view => view.Name).ToList();
            int number = 1;
            while (names.Contains("3D View " + number))
            {
                number++;
            }
            return document.AddElement(new View3D("3D View " + number));
        }
    }
}
