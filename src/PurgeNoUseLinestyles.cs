/*
 * Collects the user-defined subcategories of the Lines category, keeps those that no detail or
 * model curve in the document uses, lists their names in a dialog and then deletes them. A curve
 * counts as a use when its line style name equals the subcategory name, so styles are matched by
 * name rather than by id. Deletion happens in one transaction after the dialog closes, whatever
 * the user chooses there. A style that fails to delete is reported and skipped, and the rest are
 * still committed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ALBETRA
{
    /// <summary>
    /// Manual mode is needed because Execute starts and commits its own Transaction around the
    /// deletions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PurgeNoUseLinestyles : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Получаем категорию "Линии"
            Category linesCategory = Category.GetCategory(doc, BuiltInCategory.OST_Lines);
            var subCategories = linesCategory.SubCategories.Cast<Category>().ToList();

            // Список для всех пользовательских стилей
            ICollection<Category> nonBuiltInCategories = new List<Category>();
            foreach (Category subCat in subCategories)
            {
                // Built-in line styles have ids equal to a BuiltInCategory member, so only
                // subcategories whose id matches no enum value are treated as user styles that may
                // be purged.
                if (!Enum.IsDefined(typeof(BuiltInCategory), subCat.Id.IntegerValue))
                {
                    nonBuiltInCategories.Add(subCat);
                }
            }

            // Собираем все линии, используемые на схемах
            var linesInUse = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Lines)
                .WherePasses(new LogicalOrFilter(new List<ElementFilter>
                {
            new CurveElementFilter(CurveElementType.DetailCurve),
            new CurveElementFilter(CurveElementType.ModelCurve)
                }))?.Cast<CurveElement>().ToList();


            // Список для фильтрации ненужных стилей
            ICollection<Category> unusedStyles = new List<Category>();
            foreach (Category cat in nonBuiltInCategories)
            {
                // For example, if no curve's style is named the same as the subcategory, count is
                // 0 and the style is marked unused.
                int count = linesInUse.Where(k => k.LineStyle.Name == cat.Name).Count();
                if (count == 0)
                {
                    unusedStyles.Add(cat);
                }
            }

            // Уведомление о неиспользуемых стилях
            TaskDialog td = new TaskDialog("Неиспользуемые стили линий");
            string unusedStylesNames = string.Join("\n", unusedStyles.Select(cat => cat.Name));
            td.MainContent = "Следующие стили линий не используются:\n" + unusedStylesNames;
            // The dialog has no choice that stops the purge. With an empty list it shows only the
            // heading line, and the transaction below then deletes nothing.
            td.Show();

            // Удаление ненужных стилей
            using (Transaction transaction = new Transaction(doc, "Удаление неиспользуемых стилей линий"))
            {
                transaction.Start();
                foreach (var cat in unusedStyles)
                {
                    try
                    {
                        // Each deletion has its own try block, so one failing style does not stop
                        // the others.
                        doc.Delete(cat.Id);
                    }
                    catch (Exception ex)
                    {
                        TaskDialog.Show("Ошибка", "Не удалось удалить стиль: " + cat.Name + ". Ошибка: " + ex.Message);
                    }
                }
                // Commit keeps every deletion that succeeded, even if some styles failed.
                transaction.Commit();
            }

            return Result.Succeeded;
        }


    }
}
