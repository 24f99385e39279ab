using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ALBETRA
{
    public partial class ALBETRA_CopyFilter_UserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set once in the constructor from the command's active document.
        /// </summary>
        public UIDocument uiDoc;
        /// <summary>
        /// Revit document that every lookup and the filter-copy transaction run against.
        /// </summary>
        public Document doc;
        private IList<Autodesk.Revit.DB.View> Views;
        private IList<Autodesk.Revit.DB.View> ViewsWithFiltersFiltered;
        private IList<Autodesk.Revit.DB.View> ViewsWithFilters;
        /// <summary>
        /// Rebuilt on every search in the right box, so checkmarks made before a search are lost
        /// when the list is replaced.
        /// </summary>
        private List<ViewViewModel> ViewsToInsert;
        private IList<Autodesk.Revit.DB.View> ViewsToInsertFiltered;
        private Autodesk.Revit.DB.View selectedView;
        private List<FilterElement> filters = new List<FilterElement>();



        /// <summary>
        /// Both lists are filled once here; views created or changed while the window is open do
        /// not appear.
        /// </summary>
        public ALBETRA_CopyFilter_UserControl(UIDocument uiDoc)
        {
            InitializeComponent();
            this.uiDoc = uiDoc;
            this.doc = uiDoc.Document;

            // Views are sorted by name in descending order, and both the source and target lists
            // keep that order.
            Views = GetAllViews(doc);

            // Filter views containing at least one filter
            ViewsWithFilters = new List<Autodesk.Revit.DB.View>(Views)
                .Where(view => view.GetFilters().Count > 0)
                .ToList();
            // Only views that already carry at least one filter can serve as a source, so the
            // combo box starts with this narrower list.
            ViewsComboBox.ItemsSource = ViewsWithFilters;

            // The target list holds every allowed view, including those without filters and the
            // source view itself.
            var viewViewModels = Views.Select(v => new ViewViewModel
            {
                ViewName = v.Name,
                ViewId = v.Id
            }).ToList();
            DestViewsDataGrid.ItemsSource = viewViewModels;
        }

        //Юзер ввел строку в поиск заполнил лист в контроле ComboBox
        private void TextboxFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Lower-casing both sides makes the search case-insensitive; a query of only spaces
            // counts as empty and restores the full list.
            string query = textbox_filter.Text.ToLower();

            // If the query is empty or only spaces, show all items
            if (!string.IsNullOrWhiteSpace(query))
            {
                ViewsWithFiltersFiltered = ViewsWithFilters.Where(v => v.Name.ToLower().Contains(query)).ToList();
                ViewsComboBox.ItemsSource = ViewsWithFiltersFiltered;
            }
            else
            {
                ViewsComboBox.ItemsSource = ViewsWithFilters;
            }

        }

        /// <summary>
        /// Templates, view types outside the list, such as schedules and sheets, and views that take
        /// no visibility or graphics overrides (and so no filters) are never offered as source or
        /// target.
        /// </summary>
        private IList<Autodesk.Revit.DB.View> GetAllViews(Document doc)
        {
            // Collect all elements of the View class
            FilteredElementCollector viewCollector = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.View)).WhereElementIsNotElementType();

            // Define the allowed view types
            List<ViewType> allowedViewTypes = new List<ViewType>
    {
        ViewType.FloorPlan,
        ViewType.CeilingPlan,
        ViewType.ThreeD,
        ViewType.Section,
        ViewType.Elevation,
        ViewType.DraftingView,
        ViewType.AreaPlan,
        ViewType.Rendering,
        ViewType.Legend,
        ViewType.EngineeringPlan,
        ViewType.Walkthrough
    };

            // Convert the FilteredElementCollector to a List<View>
            List<Autodesk.Revit.DB.View> allViews = viewCollector.Cast<Autodesk.Revit.DB.View>().ToList();

            // Filter the collection to include only non-templates, allowed view types that take filters
            allViews = allViews
                .Where(view => !view.IsTemplate && allowedViewTypes.Contains(view.ViewType) && view.AreGraphicsOverridesAllowed())
                .OrderByDescending(view => view.Name)
                .ToList();

            return allViews;
        }


        private void TextboxFilter_TextChangedRight(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string query = textbox_filterRight.Text.ToLower();

            // If the query is empty or only spaces, show all items
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The target search runs over all views, not only those with filters.
                ViewsToInsertFiltered = Views.Where(v => v.Name.ToLower().Contains(query)).ToList();

                ViewsToInsert = ViewsToInsertFiltered.Select(v => new ViewViewModel
                {
                    ViewName = v.Name,
                    ViewId = v.Id
                }).ToList();

                DestViewsDataGrid.ItemsSource = ViewsToInsert;
            }
            else
            {
                ViewsToInsert = Views.Select(v => new ViewViewModel
                {
                    ViewName = v.Name,
                    ViewId = v.Id
                }).ToList();

                DestViewsDataGrid.ItemsSource = ViewsToInsert;
            }
        }

        /// <summary>
        /// The combo box selection can go null when a search swaps its ItemsSource, so a null item
        /// leaves the previous filter grid and selectedView in place.
        /// </summary>
        private void ViewsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewsComboBox.SelectedItem != null)
            {
                selectedView = ViewsComboBox.SelectedItem as Autodesk.Revit.DB.View;
                IList<ElementId> filterIds = selectedView.GetFilters();

                // The shared list is reused by the header checkbox handlers, so it must hold only
                // the current source view's filters.
                filters.Clear(); // Очищаем список перед заполнением

                // Заполняем list фильтрами параметров и фильтрами выбора
                foreach (var filterId in filterIds)
                {
                    Element element = doc.GetElement(filterId);
                    // Only parameter and selection filters are listed; any other id returned by
                    // GetFilters is skipped.
                    if (element is Autodesk.Revit.DB.ParameterFilterElement || element is Autodesk.Revit.DB.SelectionFilterElement)
                    {
                        filters.Add(element as FilterElement);
                    }
                }

                // Создаем view model фильтров, все фильтры отмечены
                var filterViewModels = filters.Select(f => new FilterViewModel
                {
                    FilterName = f.Name,
                    FilterId = f.Id,
                    IsChecked = true
                }).ToList();

                FiltersDataGrid.ItemsSource = filterViewModels; // Устанавливаем ItemsSource для FiltersDataGrid
            }
        }

        /// <summary>
        /// Checking or unchecking the header rebuilds the rows from the filter list, so it resets
        /// every row rather than only the visible ones.
        /// </summary>
        private void HeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var filterViewModels = filters.Select(f => new FilterViewModel
            {
                FilterName = f.Name,
                FilterId = f.Id,
                IsChecked = true
            }).ToList();
            FiltersDataGrid.ItemsSource = filterViewModels;
        }

        private void HeaderCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var filterViewModels = filters.Select(f => new FilterViewModel
            {
                FilterName = f.Name,
                FilterId = f.Id,
                IsChecked = false
            }).ToList();
            FiltersDataGrid.ItemsSource = filterViewModels;
        }

        
        private void ApplyFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Получаем выбранные фильтры
            var selectedFilters = FiltersDataGrid.Items.Cast<FilterViewModel>()
                .Where(item => item.IsChecked)
                .ToList(); // Преобразуем в List

            // Получаем выбранные виды
            var selectedViews = DestViewsDataGrid.Items.Cast<ViewViewModel>()
                .Where(item => item.IsChecked)
                .ToList(); // Преобразуем в List

            // The non-short-circuit | evaluates both counts; the result is the same as ||.
            if (selectedViews.Count == 0 | selectedFilters.Count == 0)
            {
                ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Please, select at least one filter and one view");
                smw.Show();
                smw.Activate();
             }
            else
            {
                // All target views change in one transaction, so every edit commits together.
                using (Transaction t = new Transaction(doc, "Copy filters"))
                {
                    t.Start();
                    // Проходим по каждому выбранному виду
                    foreach (var viewVM in selectedViews)
                    {
                        // Получаем элемент вида по его Id
                        Autodesk.Revit.DB.View targetView = doc.GetElement(viewVM.ViewId) as Autodesk.Revit.DB.View;
                        // The source view is skipped too when it is ticked as a target: removing
                        // its filters below would reset the overrides that are copied from it.
                        if (targetView == null || (selectedView != null && targetView.Id == selectedView.Id))
                            continue; // Если вид не найден, пропускаем
                                      // Получаем текущий список фильтров вида
                        ICollection<ElementId> currentFilters = targetView.GetFilters();

                        // Удаляем существующие фильтры из фильтров для применения
                        foreach (var filterVM in selectedFilters)
                        {
                            // A filter already on the target is removed before being re-added, so
                            // the add below does not hit an existing filter and the target's old
                            // overrides are replaced by the source's.
                            if (currentFilters.Contains(filterVM.FilterId))
                            {
                                targetView.RemoveFilter(filterVM.FilterId);
                            }
                        }

                        foreach (var filterVM in selectedFilters)
                        {
                            // Filters go onto the target in the order they appear in the grid.
                            targetView.AddFilter(filterVM.FilterId);

                            // Копируем переопределения из selectedView, если они есть
                            if (selectedView != null)
                            {
                                // Получаем переопределения из selectedView
                                var overrideSettings = selectedView.GetFilterOverrides(filterVM.FilterId);
                                // Overrides and visibility are read from the source view that was
                                // current when Apply was pressed.
                                targetView.SetFilterOverrides(filterVM.FilterId, overrideSettings);

                                // Копируем видимость фильтра из selectedView
                                bool isVisible = selectedView.GetFilterVisibility(filterVM.FilterId);
                                targetView.SetFilterVisibility(filterVM.FilterId, isVisible);
                            }

                        }
                    }
                    t.Commit();
                }
                // This message is shown after the commit even when every target view was skipped
                // as not found.
                ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Filters succesfully aplied");
                smw.Show();
                smw.Activate();
            }
        }

        // Класс-обертка для отображения фильтра в DataGrid с флагом выбора
        private class FilterViewModel
        {
            public string FilterName { get; set; }
            public ElementId FilterId { get; set; }
            public bool IsChecked { get; set; }
        }

        private class ViewViewModel
        {
            public string ViewName { get; set; }
            public ElementId ViewId { get; set; }
            public bool IsChecked { get; set; }
        }
    }
}
