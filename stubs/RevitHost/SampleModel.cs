// Host example: plays Revit's part for the add-in, here where Revit cannot be had. This file is its short
// sample model, which holds what the add-in's commands read.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitHost
{
    /// <summary>
    /// Builds the one Document that the host hands to the command. Elements go in through
    /// AddElement, Type makes a Family with its own empty Document plus one FamilySymbol of the
    /// same name, and Box gives an element a box-shaped Solid. The ids of the two lamp instances
    /// come back as the selection.
    /// </summary>
    internal static class SampleModel
    {
        /// <summary>
        /// One storey (floor, ceiling, a wall at x = 0, a column), a linked model with a floor,
        /// lamps under the ceiling (the selection), fire-protection devices and a sign type, line
        /// styles, subcategories, families, view filters, views and worksets.
        /// </summary>
        public static Document Create(out ICollection<ElementId> selection)
        {
            Document doc = new Document();
            Categories categories = doc.Settings.Categories;

            Category lines = Category.GetCategory(doc, BuiltInCategory.OST_Lines);
            doc.AddElement(new CurveElement(CurveElementType.DetailCurve, new GraphicsStyle(categories.NewSubcategory(lines, "Dashed"))) { Name = "Detail line", Category = lines });
            categories.NewSubcategory(lines, "Obsolete dots");

            Category generic = Category.GetCategory(doc, BuiltInCategory.OST_GenericModel);
            categories.NewSubcategory(generic, "Glass");
            categories.NewSubcategory(generic, "Old frame");
            Document planterDoc = new Document();
            planterDoc.Settings.Categories.NewSubcategory(Category.GetCategory(planterDoc, BuiltInCategory.OST_GenericModel), "Glass");
            doc.AddElement(new Family("Planter", generic, planterDoc));

            Box(doc, new Floor { Name = "Slab 300" }, new XYZ(-5, -5, -1), new XYZ(35, 35, 0));
            Box(doc, new Ceiling { Name = "Ceiling 600x600" }, new XYZ(0, 0, 9), new XYZ(30, 30, 9.2));
            Box(doc, new Wall { Name = "Wall 300", Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) }, new XYZ(-1, 0, 0), new XYZ(0, 30, 12));
            FamilyInstance column = doc.AddElement(new FamilyInstance(Type(doc, BuiltInCategory.OST_StructuralColumns, "Column 300x300"), new XYZ(20, 15, 0)));
            column.SetGeometry(new GeometryInstance(new[] { Solid.CreateBox(new XYZ(-0.5, -0.5, 0), new XYZ(0.5, 0.5, 12)) }, Transform.CreateTranslation(new XYZ(20, 15, 0))));

            Document linked = new Document();
            Box(linked, new Floor { Name = "Linked slab" }, new XYZ(0, 0, 11), new XYZ(30, 30, 12));
            doc.AddElement(new RevitLinkInstance(linked, Transform.CreateTranslation(new XYZ(40, 0, 0))) { Name = "Structure.rvt" });

            FamilySymbol lamp = Type(doc, BuiltInCategory.OST_ElectricalFixtures, "Lamp");
            selection = new List<ElementId>
            {
                doc.AddElement(new FamilyInstance(lamp, new XYZ(4.7, 3, 8.5))).Id,
                doc.AddElement(new FamilyInstance(lamp, new XYZ(10.2, 7.9, 8.5))).Id
            };

            FamilySymbol extinguisher = Type(doc, BuiltInCategory.OST_FireAlarmDevices, "Extintor");
            foreach (XYZ point in new[] { new XYZ(2, 10, 4), new XYZ(3, 11, 4), new XYZ(18, 14.5, 4) })
            {
                doc.AddElement(new FamilyInstance(extinguisher, point)).Parameters.Add(new Parameter("Zona", "A"));
            }
            FamilySymbol sign = Type(doc, BuiltInCategory.OST_SecurityDevices, "Cartel");
            sign.InstanceParameters.Add(new Parameter("Banderola", 0));
            foreach (string order in new[] { "BocaIncendioEquipada", "AvisadorSonoro", "PulsadorAlarma", "ExtintorCo2", "ExtintorPolvo", "NoUsarCasoIncendio", "NoUtilizarCasoEmergencia" })
            {
                sign.InstanceParameters.Add(new Parameter("Cartel_" + order + "_Orden", 0));
            }

            doc.AddElement(new ViewFamilyType("3D View", ViewFamily.ThreeDimensional));
            ParameterFilterElement phaseOne = doc.AddElement(new ParameterFilterElement("GEN-Fase-Mar-Fase_I"));
            doc.AddElement(new ParameterFilterElement("GEN-Fase-Mar-Fase_II"));
            ParameterFilterElement structure = doc.AddElement(new ParameterFilterElement("Structure only"));
            doc.AddElement(new SelectionFilterElement("Selected rooms"));
            View level1 = doc.AddElement(new View(ViewType.FloorPlan, "Level 1"));
            level1.AddFilter(structure.Id);
            level1.AddFilter(phaseOne.Id);
            level1.SetFilterVisibility(phaseOne.Id, false);
            doc.AddElement(new View(ViewType.CeilingPlan, "Level 1"));
            doc.AddElement(new View(ViewType.FloorPlan, "Plan template", isTemplate: true));

            Workset.Create(doc, "Architecture");
            Workset.Create(doc, "Structure");
            return doc;
        }

        private static FamilySymbol Type(Document doc, BuiltInCategory category, string name) =>
            doc.AddElement(new FamilySymbol(doc.AddElement(new Family(name, Category.GetCategory(doc, category), new Document())), name));

        private static void Box(Document doc, Element element, XYZ min, XYZ max) =>
            doc.AddElement(element).SetGeometry(Solid.CreateBox(min, max));
    }
}
