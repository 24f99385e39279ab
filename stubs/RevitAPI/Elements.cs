// Stand-in for Revit's API (Autodesk.Revit.DB elements and parameters): Revit is the host and cannot be had here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public static ElementId InvalidElementId => new ElementId(-1);

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ElementId left, ElementId right) => !(left == right);
    }

    public class ElementSet : List<Element>
    {
    }

    public enum BuiltInParameter
    {
        SYMBOL_FAMILY_NAME_PARAM = -1002002
    }

    public class Definition
    {
        internal Definition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A text or an integer parameter, as the host declares it.
    /// </summary>
    public class Parameter
    {
        private readonly string text;
        private int? number;

        public Parameter(string name, string value)
        {
            Definition = new Definition(name);
            text = value;
        }

        public Parameter(string name, int value)
        {
            Definition = new Definition(name);
            number = value;
        }

        public Definition Definition { get; }

        /// <summary>
        /// The text of a text parameter; null for an integer one.
        /// </summary>
        public string AsString() => number.HasValue ? null : text;

        public string AsValueString() => number.HasValue ? number.Value.ToString(CultureInfo.InvariantCulture) : text;

        public int AsInteger() => number ?? 0;

        /// <summary>
        /// False, and nothing changes, when the parameter does not hold an integer.
        /// </summary>
        public bool Set(int value)
        {
            if (!number.HasValue)
            {
                return false;
            }
            number = value;
            return true;
        }

        internal Parameter Copy() => number.HasValue ? new Parameter(Definition.Name, number.Value) : new Parameter(Definition.Name, text);
    }

    public class ParameterSet : List<Parameter>
    {
    }

    public class Element
    {
        private readonly List<GeometryObject> geometry = new List<GeometryObject>();

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public virtual Parameter get_Parameter(BuiltInParameter parameterId) => null;

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        /// <summary>
        /// Null for an element without geometry.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => geometry.Count == 0 ? null : new GeometryElement(geometry);

        /// <summary>
        /// The host's way to give an element its body.
        /// </summary>
        public void SetGeometry(params GeometryObject[] objects)
        {
            geometry.Clear();
            geometry.AddRange(objects);
        }
    }

    public class ElementType : Element
    {
    }

    public class Family : Element
    {
        public Family(string name, Category familyCategory, Document familyDocument, bool isInPlace = false)
        {
            Name = name;
            FamilyCategory = familyCategory;
            FamilyDocument = familyDocument;
            IsInPlace = isInPlace;
        }

        public Category FamilyCategory { get; }
        public bool IsInPlace { get; }

        /// <summary>
        /// An in-place family, or one without a document of its own, cannot be opened.
        /// </summary>
        public bool IsEditable => !IsInPlace && FamilyDocument != null;

        internal Document FamilyDocument { get; }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name)
        {
            Family = family;
            Name = name;
            Category = family.FamilyCategory;
        }

        public Family Family { get; }

        /// <summary>
        /// The instance parameters that the family type declares; every new instance gets its own copy.
        /// </summary>
        public ParameterSet InstanceParameters { get; } = new ParameterSet();

        public override Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM ? new Parameter("Family Name", Family.Name) : null;
    }

    public class FamilyInstance : Element
    {
        public FamilyInstance(FamilySymbol symbol, XYZ location)
        {
            Symbol = symbol;
            Name = symbol.Name;
            Category = symbol.Category;
            Location = new LocationPoint(location);
            foreach (Parameter parameter in symbol.InstanceParameters)
            {
                Parameters.Add(parameter.Copy());
            }
        }

        public FamilySymbol Symbol { get; }

        public override ElementId GetTypeId() => Symbol.Id;
    }

    public class Floor : Element
    {
    }

    public class Ceiling : Element
    {
    }

    public class Wall : Element
    {
    }

    public class RevitLinkInstance : Element
    {
        private readonly Document linkDocument;
        private readonly Transform totalTransform;

        /// <summary>
        /// A null document stands for an unloaded link.
        /// </summary>
        public RevitLinkInstance(Document linkDocument, Transform totalTransform)
        {
            this.linkDocument = linkDocument;
            this.totalTransform = totalTransform;
        }

        public Document GetLinkDocument() => linkDocument;

        public Transform GetTotalTransform() => totalTransform;
    }

    public enum CurveElementType
    {
        ModelCurve,
        DetailCurve
    }

    /// <summary>
    /// The graphics style of a line style, that is of a subcategory of Lines.
    /// </summary>
    public class GraphicsStyle : Element
    {
        public GraphicsStyle(Category category)
        {
            Name = category.Name;
        }
    }

    /// <summary>
    /// A detail or model line drawn with a line style.
    /// </summary>
    public class CurveElement : Element
    {
        public CurveElement(CurveElementType curveElementType, Element lineStyle)
        {
            CurveElementType = curveElementType;
            LineStyle = lineStyle;
        }

        public CurveElementType CurveElementType { get; }
        public Element LineStyle { get; }
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; set; }

        /// <summary>
        /// The turn in plan, in radians, counter-clockwise.
        /// </summary>
        public double Rotation { get; internal set; }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Turns the element's point about the axis (Rodrigues' rotation) and adds the turn in plan
        /// to its rotation.
        /// </summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.CheckModifiable();
            Element element = document.GetElement(elementId) ?? throw new ArgumentException("The element is not in the document.");
            if (element.Location is LocationPoint location)
            {
                XYZ origin = axis.GetEndPoint(0);
                XYZ k = axis.Direction;
                XYZ v = location.Point - origin;
                XYZ turned = v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
                location.Point = origin + turned;
                location.Rotation += angle * k.Z;
            }
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}
