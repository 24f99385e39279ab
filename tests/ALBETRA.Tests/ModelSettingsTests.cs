/*
 * Runs three model-tidying commands against in-memory documents and checks what they leave: unused
 * user line styles purged, subcategories that no family document holds deleted while three text
 * reports are written, and one 3D view made per listed filter. Each test builds a Document, adds
 * subcategories, families, curves or filters, runs the command through Host.Run, then compares
 * subcategory names, printed dialog text, report files or the views created. The subcategory test
 * runs its command twice on one model, the second time with the report paths blocked, so its steps
 * depend on that order.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace ALBETRA.Tests
{
    public class ModelSettingsTests
    {
        /// <summary>
        /// Names come back in the order SubCategories enumerates them, and Assert.Equal compares
        /// arrays element by element, so each expected array fixes that order as well as the set of
        /// names.
        /// </summary>
        private static string[] SubcategoryNames(Document document, BuiltInCategory category) =>
            Category.GetCategory(document, category).SubCategories.Select(subcategory => subcategory.Name).ToArray();

        [Fact]
        public void PurgeListsAndDeletesOnlyTheUserLineStyleThatNoLineUses()
        {
            Document doc = new Document();
            Category lines = Category.GetCategory(doc, BuiltInCategory.OST_Lines);
            // "Dashed" is referenced by a detail curve through its GraphicsStyle, so it counts as
            // used; "Dotted" has no curve and is the one expected to go.
            Category used = doc.Settings.Categories.NewSubcategory(lines, "Dashed");
            doc.Settings.Categories.NewSubcategory(lines, "Dotted");
            doc.AddElement(new CurveElement(CurveElementType.DetailCurve, new GraphicsStyle(used)) { Category = lines });

            // Host.Run fails the test unless the command returns Succeeded, and hands back what
            // its dialogs printed.
            string output = Host.Run(new PurgeNoUseLinestyles(), doc);

            // The document's own hidden-lines subcategory survives and is never printed, so only
            // the styles the test added are candidates.
            Assert.Equal(new[] { "Dashed", "OST_HiddenLines" }, SubcategoryNames(doc, BuiltInCategory.OST_Lines));
            Assert.Contains("Dotted", output);
            Assert.DoesNotContain("Dashed", output);
            Assert.DoesNotContain("OST_HiddenLines", output);
        }

        [Fact]
        public void SubcategoriesKeepsWhatAFamilyUsesDeletesTheRestAndWritesTheReports()
        {
            Document doc = new Document();
            Category generic = Category.GetCategory(doc, BuiltInCategory.OST_GenericModel);
            // Glass and Frame both sit under Generic Models in the project; only Glass also exists
            // in the Lamp family's own document, so Frame is the unused one.
            doc.Settings.Categories.NewSubcategory(generic, "Glass");
            doc.Settings.Categories.NewSubcategory(generic, "Frame");
            Document lampDoc = new Document();
            lampDoc.Settings.Categories.NewSubcategory(Category.GetCategory(lampDoc, BuiltInCategory.OST_GenericModel), "Glass");
            doc.AddElement(new Family("Lamp", generic, lampDoc));
            // A second family of the category, with a name of its own, is listed under itself only.
            doc.Settings.Categories.NewSubcategory(generic, "Steel");
            Document bracketDoc = new Document();
            bracketDoc.Settings.Categories.NewSubcategory(Category.GetCategory(bracketDoc, BuiltInCategory.OST_GenericModel), "Steel");
            doc.AddElement(new Family("Bracket", generic, bracketDoc));

            // A fresh folder per run keeps this test's report files apart from any others.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            Host.Run(new SubcategoriesManage(), doc, folder);

            Assert.Equal(new[] { "Glass", "Steel" }, SubcategoryNames(doc, BuiltInCategory.OST_GenericModel));
            string families1 = File.ReadAllText(Path.Combine(folder, @"F:\families1.txt"));
            // The Lamp entry is cut from its name up to Bracket's, so this relies on Lamp being
            // written first; with Bracket first the length would be negative and Substring would
            // throw.
            string lampEntry = families1.Substring(families1.IndexOf("Lamp"), families1.IndexOf("Bracket") - families1.IndexOf("Lamp"));
            Assert.Contains("Glass", lampEntry);
            Assert.DoesNotContain("Steel", lampEntry);
            // The kept Glass is expected in the second report and the deleted Frame in the third.
            Assert.Contains("Glass", File.ReadAllText(Path.Combine(folder, @"F:\families2.txt")));
            Assert.Contains("Frame", File.ReadAllText(Path.Combine(folder, @"F:\families3.txt")));
            Directory.Delete(folder, true);

            // Reports that cannot be written are told of, and the purge still runs.
            doc.Settings.Categories.NewSubcategory(generic, "Frame");
            // Frame was added again just above so the second run has something to purge; a
            // directory standing at each report path makes writing that file fail.
            foreach (string report in new[] { @"F:\families1.txt", @"F:\families2.txt", @"F:\families3.txt" })
            {
                Directory.CreateDirectory(Path.Combine(folder, report));
            }
            string output = Host.Run(new SubcategoriesManage(), doc, folder);

            // The failed reports do not stop the purge: Frame is gone again.
            Assert.Equal(new[] { "Glass", "Steel" }, SubcategoryNames(doc, BuiltInCategory.OST_GenericModel));
            Assert.Contains(@"File not saved to F:\families3.txt", output);
            // No report was written, so no success message appears at all.
            Assert.DoesNotContain("File saved", output);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SubcategoriesSkipsBuiltInsAndLinesKeepsWhatInPlaceAndCurtainPanelFamiliesMayUseAndMatchesNamesAcrossCategories()
        {
            Document doc = new Document();
            Categories categories = doc.Settings.Categories;
            Category walls = Category.GetCategory(doc, BuiltInCategory.OST_Walls);
            Category panels = Category.GetCategory(doc, BuiltInCategory.OST_CurtainWallPanels);
            Category generic = Category.GetCategory(doc, BuiltInCategory.OST_GenericModel);
            categories.NewSubcategory(walls, "Niche");
            categories.NewSubcategory(panels, "Panel glass");
            // Old panel is held by no family, so unlike Panel glass it is removed even under the
            // curtain panel category.
            categories.NewSubcategory(panels, "Old panel");
            categories.NewSubcategory(generic, "Chrome");
            // Unused line is in no family yet survives, because this command leaves the Lines
            // category alone.
            categories.NewSubcategory(Category.GetCategory(doc, BuiltInCategory.OST_Lines), "Unused line");
            // The in-place family cannot be opened, so it keeps "Niche"; the curtain panel keeps "Panel glass".
            doc.AddElement(new Family("Wall niche", walls, null, isInPlace: true));
            Document panelDoc = new Document();
            panelDoc.Settings.Categories.NewSubcategory(Category.GetCategory(panelDoc, BuiltInCategory.OST_CurtainWallPanels), "Panel glass");
            doc.AddElement(new Family("Panel", panels, panelDoc));
            // The tap holds "Chrome" under Walls, not under its own category.
            Document tapDoc = new Document();
            tapDoc.Settings.Categories.NewSubcategory(Category.GetCategory(tapDoc, BuiltInCategory.OST_Walls), "Chrome");
            // Chrome survives under Generic Models although the tap's family document holds it
            // only under Walls, so a name held under any category keeps it.
            doc.AddElement(new Family("Tap", generic, tapDoc));

            Host.Run(new SubcategoriesManage(), doc, Path.GetTempPath());

            Assert.Equal(new[] { "Niche", "OST_HiddenWallLines" }, SubcategoryNames(doc, BuiltInCategory.OST_Walls));
            Assert.Equal(new[] { "Panel glass" }, SubcategoryNames(doc, BuiltInCategory.OST_CurtainWallPanels));
            Assert.Equal(new[] { "Chrome" }, SubcategoryNames(doc, BuiltInCategory.OST_GenericModel));
            Assert.Equal(new[] { "OST_HiddenLines", "Unused line" }, SubcategoryNames(doc, BuiltInCategory.OST_Lines));
        }

        [Fact]
        public void ViewsPerFilterMakesOneViewPerListedFilterShowingOnlyItsOwn()
        {
            Document doc = new Document();
            doc.AddElement(new ViewFamilyType("3D View", ViewFamily.ThreeDimensional));
            ParameterFilterElement first = doc.AddElement(new ParameterFilterElement("GEN-Fase-Mar-Fase_I"));
            // Walls only is the unlisted filter: the assertions below expect no view named after
            // it and no view carrying it.
            doc.AddElement(new ParameterFilterElement("Walls only"));
            ParameterFilterElement second = doc.AddElement(new ParameterFilterElement("GEN-Fase-Cub-Fase_II_CubiertaPlana_TorreonOeste"));

            Host.Run(new mivoDor.NewViewsperfilter(), doc);

            View3D[] views = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().ToArray();
            // Views come in filter order and each is named after its filter.
            Assert.Equal(new[] { first.Name, second.Name }, views.Select(view => view.Name));
            foreach (View3D view in views)
            {
                // Every view carries both listed filters in the same order, but only its own one
                // is visible.
                Assert.Equal(new[] { first.Id, second.Id }, view.GetFilters());
                Assert.Equal(view.Name == first.Name, view.GetFilterVisibility(first.Id));
                Assert.Equal(view.Name == second.Name, view.GetFilterVisibility(second.Id));
            }
        }
    }
}
