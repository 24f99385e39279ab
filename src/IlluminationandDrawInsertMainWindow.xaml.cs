/*
 * Collects, in a WPF window over a Revit document, the settings and element sets that the rest of
 * the program reads from the window's public fields. The height, grouping-radius and floor-height
 * numbers and the banderola flag come from text boxes and radio buttons. The cartel category, its
 * family type and its workset come from chained combo boxes, and a parameter name and one of its
 * values come from a second chain. Five tabs each pair a category combo with a grid of that
 * category's family types and a text filter over the grid. The export button turns every ticked
 * type into that type's placed instances. The private row lists are the state the grids, the
 * filters and the export all share.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Collections.Generic;
using System.Data;
using ALBETRA;
using System.Windows.Input;

namespace ALBETRA
{
    public partial class IlluminationandDrawInsertMainWindow : Window
    {
        /// <summary>
        /// Written only by the four radio-button handlers below, and false until one of them runs.
        /// </summary>
        public bool banderola = false;
        /// <summary>
        /// These three start at fixed defaults and change only when their text box holds text that
        /// parses as a whole number; clearing a box keeps the last parsed value.
        /// </summary>
        public double alturaCartel = 2000;
        public double radioAgrupacion = 500;
        public double alturaPiso = 2800;

        /// <summary>
        /// Filled only by the export button, which clears all five first, so each list holds the
        /// result of the latest export alone.
        /// </summary>
        public List<Element> listPCI_Elements_ExtintorPolvo = new List<Element>();
        public List<Element> listPCI_Elements_ExtintorCO2 = new List<Element>();
        public List<Element> listPCI_Elements_BIE = new List<Element>();
        public List<Element> listPCI_Elements_Pulsador = new List<Element>();
        public List<Element> listPCI_Elements_Avisador = new List<Element>();
        /// <summary>
        /// Set once in the constructor and passed to every lookup below, which all assume it is the
        /// document the window was opened on.
        /// </summary>
        private Document doc;

        /// <summary>
        /// Must be set before LookForFamilyTypeUsingCategory runs, because that method reads this
        /// field instead of taking the category as an argument.
        /// </summary>
        private Category selectedCartelCategory;
        /// <summary>
        /// Only the Definition.Name of this Parameter is used when the value list is built, so it
        /// serves as a name for the parameter rather than as the value of one element.
        /// </summary>
        public Parameter filterparametrElementPCI;
        /// <summary>
        /// Holds the last picked value and is not cleared when a different parameter is chosen.
        /// </summary>
        public string filterParametrElementPCIValue;
        /// <summary>
        /// These five keep the tab's last chosen category; the grids and the export work from the
        /// matching rows list instead.
        /// </summary>
        private Category selectedExtintorPolvoCategory;
        private Category selectedExtintorCO2Category;
        private Category selectedBIEsCategory;
        private Category selectedPulsadorCategory;
        private Category selectedAvisadorAlarmaCategory;
        /// <summary>
        /// Null until a family row is picked, and also null when the picked id does not resolve to
        /// a FamilySymbol.
        /// </summary>
        public FamilySymbol selectedCartelFamily;
        /// <summary>
        /// Null while nothing is selected, because the handler uses an as-cast.
        /// </summary>
        public Workset selectedCartelWorkset;

        /// <summary>
        /// Each grid's rows for its chosen category. The text filter shows a part of them and
        /// export reads the ticks of all of them, so a tick survives any filtering.
        /// </summary>
        private List<ElementPCIforDataGrid> rowsExtintorPolvo = new List<ElementPCIforDataGrid>();
        private List<ElementPCIforDataGrid> rowsExtintorCO2 = new List<ElementPCIforDataGrid>();
        private List<ElementPCIforDataGrid> rowsBIEs = new List<ElementPCIforDataGrid>();
        private List<ElementPCIforDataGrid> rowsPulsador = new List<ElementPCIforDataGrid>();
        private List<ElementPCIforDataGrid> rowsAvisadorAlarma = new List<ElementPCIforDataGrid>();

        /// <summary>
        /// One family type as a row; it is used both by the cartel family combo, which ignores
        /// IsChecked, and by the five grids.
        /// </summary>
        private class ElementPCIforDataGrid
        {
            /// <summary>
            /// Built as "family name - type name"; the grids sort and filter on it, and the combo
            /// displays it.
            /// </summary>
            public string nameCombined { get; set; }
            public ElementId FamilyTypeId { get; set; }
            public bool IsChecked { get; set; }
        }

        /// <summary>
        /// InitializeComponent must run before any control is touched, and doc must be set before
        /// the lookups that read it. Each category combo gets its own list from a separate
        /// FilterCategoriesSelection call, so no two combos share a list instance.
        /// </summary>
        public IlluminationandDrawInsertMainWindow(UIDocument uiDoc)
        {
            InitializeComponent();
            doc = uiDoc.Document;

            ComboBox_CartelCategory.ItemsSource = FilterCategoriesSelection(doc);
            ComboBox_CartelCategory.DisplayMemberPath = "Name";

            ComboBox_CartelWorkSet.ItemsSource = DocumentWorkSets(doc);

            // The parameters offered here are taken from one sample instance of each of the same
            // five categories, so a category with no placed instance adds no names.
            ComboBox_PCIElementParameter.ItemsSource = LookForCommonParameter(doc, FilterCategoriesSelection(doc));
            ComboBox_PCIElementParameter.DisplayMemberPath = "Definition.Name";

            ComboBoxCategoryExtintorPolvo.ItemsSource = FilterCategoriesSelection(doc);
            ComboBoxCategoryExtintorPolvo.DisplayMemberPath = "Name";

            ComboBoxCategoryExtintorCO2.ItemsSource = FilterCategoriesSelection(doc);
            ComboBoxCategoryExtintorCO2.DisplayMemberPath = "Name";

            ComboBoxCategoryBIEs.ItemsSource = FilterCategoriesSelection(doc);
            ComboBoxCategoryBIEs.DisplayMemberPath = "Name";

            ComboBoxCategoryPulsador.ItemsSource = FilterCategoriesSelection(doc);
            ComboBoxCategoryPulsador.DisplayMemberPath = "Name";

            ComboBoxCategoryAvisadorAlarma.ItemsSource = FilterCategoriesSelection(doc);
            ComboBoxCategoryAvisadorAlarma.DisplayMemberPath = "Name";
        }

        private void alturaCartel_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only a text that parses as a whole replaces the value: typing "2500" gives 2500,
            // while an empty box leaves the previous number in place.
            if (double.TryParse(TextBox_alturaCartel.Text, out double alturaCartelInput))
            {
                alturaCartel = alturaCartelInput;
            }
        }

        /// <summary>
        /// Each typed chunk must parse as a number on its own. "7" gets through, but "a", or a lone
        /// "." or "-", is rejected and never reaches the box.
        /// </summary>
        private void TextBox_alturaCartel_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!double.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same rule as the height box: the radius changes only when the whole text parses.
        /// </summary>
        private void RadioAgrupation_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (double.TryParse(TextBox_RadioAgrupation.Text, out double radioAgrupationInput))
            {
                radioAgrupacion = radioAgrupationInput;
            }
        }

        /// <summary>
        /// Same per-keystroke guard as the height box, applied to the radius box.
        /// </summary>
        private void RadioAgrupation_TextChanged_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!double.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same whole-text rule as the other two numeric boxes.
        /// </summary>
        private void alturaPiso_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (double.TryParse(TextBox_AlturaPiso.Text, out double alturaPisoInput))
            {
                alturaPiso = alturaPisoInput;
            }
        }

        /// <summary>
        /// If the two buttons switch together, both handlers in a switch write the same value: true
        /// when NaveBanderola turns on and NavePlano turns off, false for the reverse. The flag is
        /// therefore correct in either event order.
        /// </summary>
        private void RadioButton_NaveBanderola_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            banderola = true;
        }

        private void RadioButton_NaveBanderola_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            banderola = false;
        }

        private void RadioButton_NavePlano_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            banderola = false;
        }

        private void RadioButton_NavePlano_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            banderola = true;
        }

        /// <summary>
        /// The null guard covers the selection being cleared, which also raises this event.
        /// </summary>
        private void ComboBox_CartelCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBox_CartelCategory.SelectedItem != null)
            {
                selectedCartelCategory = ComboBox_CartelCategory.SelectedItem as Category;
                // The field is assigned first because the lookup reads selectedCartelCategory; the
                // family combo then gets a fresh list of every element type in that category.
                ComboBox_CartelFamily.ItemsSource = LookForFamilyTypeUsingCategory(doc);
                ComboBox_CartelFamily.DisplayMemberPath = "nameCombined";
            }
        }

        private void ComboBox_CartelFamily_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The cast yields null when the selection is cleared, and the early return then keeps
            // the previously chosen family.
            ElementPCIforDataGrid selectedFamilyItem = ComboBox_CartelFamily.SelectedItem as ElementPCIforDataGrid;
            if (selectedFamilyItem == null)
            {
                return;
            }
            ElementId selectedFamilyTypeId = selectedFamilyItem.FamilyTypeId;
            // GetElement resolves the stored id. The as-cast gives null for any element type in
            // the category that is not a FamilySymbol.
            selectedCartelFamily = doc.GetElement(selectedFamilyTypeId) as FamilySymbol;
        }

        private void Combobox_SubproyectoCartel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // No guard is needed: a cleared or non-workset selection simply stores null.
            selectedCartelWorkset = ComboBox_CartelWorkSet.SelectedItem as Workset;
        }

        private void ComboBox_PCIElementParameter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBox_PCIElementParameter.SelectedItem != null)
            {
                filterparametrElementPCI = ComboBox_PCIElementParameter.SelectedItem as Parameter;
                // The value list is rebuilt from all five categories each time the parameter
                // changes, and values are matched by the parameter's name.
                ComboBox_PCIElementParameterValue.ItemsSource = LookForAllParametersValue(doc, filterparametrElementPCI, FilterCategoriesSelection(doc));
            }
        }
        private void ComboBox_PCIElementParameterValue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBox_PCIElementParameterValue.SelectedItem != null)
            {
                // The items are the strings built by LookForAllParametersValue, so ToString
                // returns the value itself.
                filterParametrElementPCIValue = ComboBox_PCIElementParameterValue.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Only the three controls are toggled. Export reads rowsExtintorPolvo whatever this
        /// checkbox says, so disabling the tab does not remove its ticks from the export.
        /// </summary>
        private void CheckBoxExtintorPolvoEnableTab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridExtintorPolvo.IsEnabled = true;
            ComboBoxCategoryExtintorPolvo.IsEnabled = true;
            filterDataGridExtintorPolvo.IsEnabled = true;
        }

        private void CheckBoxExtintorPolvoTab_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridExtintorPolvo.IsEnabled = false;
            ComboBoxCategoryExtintorPolvo.IsEnabled = false;
            filterDataGridExtintorPolvo.IsEnabled = false;
        }

        /// <summary>
        /// Picking a category replaces the rows with a fresh unchecked list sorted by name, so
        /// earlier ticks on this tab are lost.
        /// </summary>
        private void ComboBoxSelectCategoryExtintorPolvo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBoxCategoryExtintorPolvo.SelectedItem != null)
            {
                selectedExtintorPolvoCategory = ComboBoxCategoryExtintorPolvo.SelectedItem as Category;
                rowsExtintorPolvo = LookForFamilyTypeElementPCIUsingCategory(doc, selectedExtintorPolvoCategory)
                    .OrderBy(item => item.nameCombined)
                    .ToList();
                DataGridExtintorPolvo.ItemsSource = rowsExtintorPolvo;
            }
        }

        private void filterDataGridExtintorPolvo_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // ToLower uses the current culture, and the query is not trimmed: " ext" with a
            // leading space only matches names that contain that space.
            string query = filterDataGridExtintorPolvo.Text.ToLower();
            // An empty or whitespace query shows every row of the category again.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The category's rows are filtered on every keystroke, so their ticks stay. The
                // lookup is case-insensitive because both sides are lower-cased.
                DataGridExtintorPolvo.ItemsSource = rowsExtintorPolvo
                    .Where(v => v.nameCombined.ToLower().Contains(query))
                    .ToList()
                    .OrderBy(item => item.nameCombined)
                    .ToList();
            }
            else
            {
                // Restoring the shared list itself, rather than a copy, means any tick made from
                // now on lands on the same objects the export reads.
                DataGridExtintorPolvo.ItemsSource = rowsExtintorPolvo;
            }
        }

        /// <summary>
        /// Same three-control toggle as the polvo tab, for the CO2 grid, combo and filter.
        /// </summary>
        private void CheckBoxExtintorCO2EnableTab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridExtintorCO2.IsEnabled = true;
            ComboBoxCategoryExtintorCO2.IsEnabled = true;
            filterDataGridExtintorCO2.IsEnabled = true;
        }

        private void CheckBoxExtintorCO2EnableTab_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridExtintorCO2.IsEnabled = false;
            ComboBoxCategoryExtintorCO2.IsEnabled = false;
            filterDataGridExtintorCO2.IsEnabled = false;
        }

        /// <summary>
        /// Same as the polvo handler: a fresh sorted, unchecked row list becomes both
        /// rowsExtintorCO2 and the grid's source.
        /// </summary>
        private void ComboBoxSelectCategoryExtintorCO2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBoxCategoryExtintorCO2.SelectedItem != null)
            {
                selectedExtintorCO2Category = ComboBoxCategoryExtintorCO2.SelectedItem as Category;
                rowsExtintorCO2 = LookForFamilyTypeElementPCIUsingCategory(doc, selectedExtintorCO2Category)
                    .OrderBy(item => item.nameCombined)
                    .ToList();
                DataGridExtintorCO2.ItemsSource = rowsExtintorCO2;
            }
        }

        private void filterDataGridExtintorCO2_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string query = filterDataGridExtintorCO2.Text.ToLower();
            // The filter works as the polvo one does. The filtered list holds the same row objects
            // as rowsExtintorCO2, so a tick made while filtered still reaches the export.
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataGridExtintorCO2.ItemsSource = rowsExtintorCO2
                    .Where(v => v.nameCombined.ToLower().Contains(query))
                    .ToList()
                    .OrderBy(item => item.nameCombined)
                    .ToList();
            }
            else
            {
                DataGridExtintorCO2.ItemsSource = rowsExtintorCO2;
            }
        }

        /// <summary>
        /// Same three-control toggle, for the BIEs tab.
        /// </summary>
        private void CheckBoxBIEsEnableTab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridBIEs.IsEnabled = true;
            ComboBoxCategoryBIEs.IsEnabled = true;
            filterDataGridBIEs.IsEnabled = true;
        }

        private void CheckBoxBIEsEnableTab_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridBIEs.IsEnabled = false;
            ComboBoxCategoryBIEs.IsEnabled = false;
            filterDataGridBIEs.IsEnabled = false;
        }

        /// <summary>
        /// A new category rebuilds rowsBIEs unchecked and sorted by nameCombined.
        /// </summary>
        private void ComboBoxSelectCategoryBIEs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBoxCategoryBIEs.SelectedItem != null)
            {
                selectedBIEsCategory = ComboBoxCategoryBIEs.SelectedItem as Category;
                rowsBIEs = LookForFamilyTypeElementPCIUsingCategory(doc, selectedBIEsCategory)
                    .OrderBy(item => item.nameCombined)
                    .ToList();
                DataGridBIEs.ItemsSource = rowsBIEs;
            }
        }

        private void filterDataGridBIEs_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string query = filterDataGridBIEs.Text.ToLower();
            // Case-insensitive substring filter over rowsBIEs; for example, "12" keeps every row
            // whose name contains "12".
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataGridBIEs.ItemsSource = rowsBIEs
                    .Where(v => v.nameCombined.ToLower().Contains(query))
                    .ToList()
                    .OrderBy(item => item.nameCombined)
                    .ToList();
            }
            else
            {
                DataGridBIEs.ItemsSource = rowsBIEs;
            }
        }

        /// <summary>
        /// Same three-control toggle, for the Pulsador tab.
        /// </summary>
        private void CheckBoxPulsadorEnableTab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridPulsador.IsEnabled = true;
            ComboBoxCategoryPulsador.IsEnabled = true;
            filterDataGridPulsador.IsEnabled = true;
        }

        private void CheckBoxPulsadorEnableTab_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridPulsador.IsEnabled = false;
            ComboBoxCategoryPulsador.IsEnabled = false;
            filterDataGridPulsador.IsEnabled = false;
        }

        /// <summary>
        /// A new category rebuilds rowsPulsador unchecked and sorted by nameCombined.
        /// </summary>
        private void ComboBoxSelectCategoryPulsador_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBoxCategoryPulsador.SelectedItem != null)
            {
                selectedPulsadorCategory = ComboBoxCategoryPulsador.SelectedItem as Category;
                rowsPulsador = LookForFamilyTypeElementPCIUsingCategory(doc, selectedPulsadorCategory)
                    .OrderBy(item => item.nameCombined)
                    .ToList();
                DataGridPulsador.ItemsSource = rowsPulsador;
            }
        }

        private void filterDataGridPulsador_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string query = filterDataGridPulsador.Text.ToLower();
            // Filters rowsPulsador in the same way, sharing its row objects, so ticks survive
            // filtering.
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataGridPulsador.ItemsSource = rowsPulsador
                    .Where(v => v.nameCombined.ToLower().Contains(query))
                    .ToList()
                    .OrderBy(item => item.nameCombined)
                    .ToList();
            }
            else
            {
                DataGridPulsador.ItemsSource = rowsPulsador;
            }
        }

        /// <summary>
        /// Same three-control toggle, for the AvisadorAlarma tab.
        /// </summary>
        private void CheckBoxAvisadorAlarmaEnableTab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridAvisadorAlarma.IsEnabled = true;
            ComboBoxCategoryAvisadorAlarma.IsEnabled = true;
            filterDataGridAvisadorAlarma.IsEnabled = true;
        }

        private void CheckBoxAvisadorAlarmaEnableTab_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridAvisadorAlarma.IsEnabled = false;
            ComboBoxCategoryAvisadorAlarma.IsEnabled = false;
            filterDataGridAvisadorAlarma.IsEnabled = false;
        }

        /// <summary>
        /// A new category rebuilds rowsAvisadorAlarma unchecked and sorted by nameCombined.
        /// </summary>
        private void ComboBoxSelectCategoryAvisadorAlarma_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ComboBoxCategoryAvisadorAlarma.SelectedItem != null)
            {
                selectedAvisadorAlarmaCategory = ComboBoxCategoryAvisadorAlarma.SelectedItem as Category;
                rowsAvisadorAlarma = LookForFamilyTypeElementPCIUsingCategory(doc, selectedAvisadorAlarmaCategory)
                    .OrderBy(item => item.nameCombined)
                    .ToList();
                DataGridAvisadorAlarma.ItemsSource = rowsAvisadorAlarma;
            }
        }

        private void filterDataGridAvisadorAlarma_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string query = filterDataGridAvisadorAlarma.Text.ToLower();
            // Filters rowsAvisadorAlarma in the same way, and an empty or blank query restores the
            // full list.
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataGridAvisadorAlarma.ItemsSource = rowsAvisadorAlarma
                    .Where(v => v.nameCombined.ToLower().Contains(query))
                    .ToList()
                    .OrderBy(item => item.nameCombined)
                    .ToList();
            }
            else
            {
                DataGridAvisadorAlarma.ItemsSource = rowsAvisadorAlarma;
            }
        }

        private void ExportInfotoMainFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each export gathers the instances afresh, so a second click does not add them again.
            listPCI_Elements_ExtintorPolvo.Clear();
            listPCI_Elements_ExtintorCO2.Clear();
            listPCI_Elements_BIE.Clear();
            listPCI_Elements_Pulsador.Clear();
            listPCI_Elements_Avisador.Clear();
            // The ticked rows are read from all the rows of the grid's category, those hidden by
            // the text filter too.
            List<ElementPCIforDataGrid> selectedExtintorPolvo = (rowsExtintorPolvo.Where(item => item.IsChecked)).ToList();
            // Ticked rows keep the grid's name order, so the instances of each type are appended
            // one type after another in that order.
            foreach (ElementPCIforDataGrid SelectedExtintorPolvoItem in selectedExtintorPolvo)
            {
                ElementId SelectedExtintorPolvoItemFamilyTypeId = SelectedExtintorPolvoItem.FamilyTypeId;
                List<Element> elementToAdd = new List<Element>();
                // With no document, or an id that does not resolve to a FamilySymbol, the row
                // contributes nothing and no error is raised.
                if (doc != null)
                {
                    FamilySymbol familySymbol = doc.GetElement(SelectedExtintorPolvoItemFamilyTypeId) as FamilySymbol;
                    if (familySymbol != null)
                    {
                        FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                        // The collector is narrowed to the symbol's own category and to
                        // FamilyInstance, and the loop below then keeps only this type. A type
                        // with three placed instances adds three elements.
                        List<Element> allInstancesFromType = collectorFamilyInstances.OfCategoryId(familySymbol.Category.Id).OfClass(typeof(FamilyInstance)).ToElements().ToList();
                        foreach (Element element in allInstancesFromType)
                        {
                            // Type ids are compared by their integer value, so an instance matches
                            // exactly when its type is the ticked row's type.
                            if (element.GetTypeId().IntegerValue == SelectedExtintorPolvoItemFamilyTypeId.IntegerValue)
                            {
                                elementToAdd.Add(element);
                            }
                        }
                        // Matches are appended to the public list that another part of the program
                        // reads after the window closes.
                        listPCI_Elements_ExtintorPolvo.AddRange(elementToAdd);
                    }
                }
            }

            // The CO2 grid follows the same steps: resolve each ticked type, collect its
            // instances, and append them to listPCI_Elements_ExtintorCO2.
            List<ElementPCIforDataGrid> selectedExtintorCO2 = (rowsExtintorCO2.Where(item => item.IsChecked)).ToList();
            foreach (ElementPCIforDataGrid SelectedExtintorCO2Item in selectedExtintorCO2)
            {
                ElementId SelectedExtintorCO2ItemFamilyTypeId = SelectedExtintorCO2Item.FamilyTypeId;
                List<Element> elementToAdd = new List<Element>();
                if (doc != null)
                {
                    FamilySymbol familySymbol = doc.GetElement(SelectedExtintorCO2ItemFamilyTypeId) as FamilySymbol;
                    if (familySymbol != null)
                    {
                        FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                        List<Element> allInstancesFromType = collectorFamilyInstances.OfCategoryId(familySymbol.Category.Id).OfClass(typeof(FamilyInstance)).ToElements().ToList();
                        foreach (Element element in allInstancesFromType)
                        {
                            if (element.GetTypeId().IntegerValue == SelectedExtintorCO2ItemFamilyTypeId.IntegerValue)
                            {
                                elementToAdd.Add(element);
                            }
                        }
                        listPCI_Elements_ExtintorCO2.AddRange(elementToAdd);
                    }
                }
            }

            // The BIEs grid follows the same steps, filling listPCI_Elements_BIE.
            List<ElementPCIforDataGrid> selectedBIEs = (rowsBIEs.Where(item => item.IsChecked)).ToList();
            foreach (ElementPCIforDataGrid SelectedBIEsItem in selectedBIEs)
            {
                ElementId SelectedBIEsItemFamilyTypeId = SelectedBIEsItem.FamilyTypeId;
                List<Element> elementToAdd = new List<Element>();
                if (doc != null)
                {
                    FamilySymbol familySymbol = doc.GetElement(SelectedBIEsItemFamilyTypeId) as FamilySymbol;
                    if (familySymbol != null)
                    {
                        FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                        List<Element> allInstancesFromType = collectorFamilyInstances.OfCategoryId(familySymbol.Category.Id).OfClass(typeof(FamilyInstance)).ToElements().ToList();
                        foreach (Element element in allInstancesFromType)
                        {
                            if (element.GetTypeId().IntegerValue == SelectedBIEsItemFamilyTypeId.IntegerValue)
                            {
                                elementToAdd.Add(element);
                            }
                        }
                        listPCI_Elements_BIE.AddRange(elementToAdd);
                    }
                }
            }

            // The Pulsador grid follows the same steps, filling listPCI_Elements_Pulsador.
            List<ElementPCIforDataGrid> selectedPulsador = (rowsPulsador.Where(item => item.IsChecked)).ToList();
            foreach (ElementPCIforDataGrid SelectedPulsadorItem in selectedPulsador)
            {
                ElementId SelectedPulsadorItemFamilyTypeId = SelectedPulsadorItem.FamilyTypeId;
                List<Element> elementToAdd = new List<Element>();
                if (doc != null)
                {
                    FamilySymbol familySymbol = doc.GetElement(SelectedPulsadorItemFamilyTypeId) as FamilySymbol;
                    if (familySymbol != null)
                    {
                        FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                        List<Element> allInstancesFromType = collectorFamilyInstances.OfCategoryId(familySymbol.Category.Id).OfClass(typeof(FamilyInstance)).ToElements().ToList();
                        foreach (Element element in allInstancesFromType)
                        {
                            if (element.GetTypeId().IntegerValue == SelectedPulsadorItemFamilyTypeId.IntegerValue)
                            {
                                elementToAdd.Add(element);
                            }
                        }
                        listPCI_Elements_Pulsador.AddRange(elementToAdd);
                    }
                }
            }

            // The AvisadorAlarma grid follows the same steps, filling listPCI_Elements_Avisador.
            List<ElementPCIforDataGrid> selectedAvisador = (rowsAvisadorAlarma.Where(item => item.IsChecked)).ToList();
            foreach (ElementPCIforDataGrid SelectedAvisadorItem in selectedAvisador)
            {
                ElementId SelectedAvisadorItemFamilyTypeId = SelectedAvisadorItem.FamilyTypeId;
                List<Element> elementToAdd = new List<Element>();
                if (doc != null)
                {
                    FamilySymbol familySymbol = doc.GetElement(SelectedAvisadorItemFamilyTypeId) as FamilySymbol;
                    if (familySymbol != null)
                    {
                        FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                        List<Element> allInstancesFromType = collectorFamilyInstances.OfCategoryId(familySymbol.Category.Id).OfClass(typeof(FamilyInstance)).ToElements().ToList();
                        foreach (Element element in allInstancesFromType)
                        {
                            if (element.GetTypeId().IntegerValue == SelectedAvisadorItemFamilyTypeId.IntegerValue)
                            {
                                elementToAdd.Add(element);
                            }
                        }
                        listPCI_Elements_Avisador.AddRange(elementToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Only worksets of the user kind are returned; family, view and standard worksets are left
        /// out of the combo.
        /// </summary>
        private List<Workset> DocumentWorkSets(Document doc)
        {
            return new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToList();
        }

        /// <summary>
        /// Keeps only those of the document's categories that are among the five built-in ones
        /// below, so the result has at most five entries. Their order follows the document's
        /// category enumeration, not this list.
        /// </summary>
        private List<Category> FilterCategoriesSelection(Document doc)
        {
            List<Category> ListFilteredCategories = new List<Category>();
            List<BuiltInCategory> builtInFilter = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_FireAlarmDevices,
                BuiltInCategory.OST_MechanicalEquipment,
                BuiltInCategory.OST_SecurityDevices,
                BuiltInCategory.OST_ElectricalFixtures,
                BuiltInCategory.OST_SpecialityEquipment
            };
            Categories categories = doc.Settings.Categories;
            foreach (Category category in categories)
            {
                // A built-in category's id equals its enum value. An id matching no listed value
                // simply fails the Contains test.
                if (builtInFilter.Contains((BuiltInCategory)category.Id.IntegerValue))
                {
                    ListFilteredCategories.Add(category);
                }
            }

            return ListFilteredCategories;
        }

        /// <summary>
        /// Despite the name, the result is the union of parameter names found on one sample
        /// instance per category, without duplicates and sorted by name. For example, {Mark, Level}
        /// and {Mark, Comments} give Comments, Level, Mark.
        /// </summary>
        private List<Parameter> LookForCommonParameter(Document doc, List<Category> listCategories)
        {
            List<Parameter> ListFilteredParameter = new List<Parameter>();

            // An empty category list returns an empty list immediately.
            if (listCategories.Count == 0)
            {
                return ListFilteredParameter;
            }

            foreach (Category category in listCategories)
            {
                // The category and class filters are applied to this collector in place, so
                // FirstElement yields the first placed FamilyInstance of the category, or null
                // when there is none.
                FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                collectorFamilyInstances.OfCategory((BuiltInCategory)category.Id.IntegerValue);
                collectorFamilyInstances.OfClass(typeof(FamilyInstance)).ToElements();

                Element sampleElement = collectorFamilyInstances.FirstElement();
                if (sampleElement != null)
                {
                    ParameterSet parameterSet = sampleElement.Parameters;
                    foreach (Parameter parameter in parameterSet)
                    {
                        string paramName = parameter.Definition.Name;
                        // When a name is already present, the first Parameter object seen keeps
                        // its place; this is a linear scan per parameter.
                        bool exists = ListFilteredParameter.Any(cp => cp.Definition.Name == paramName);
                        if (!exists)
                        {
                            ListFilteredParameter.Add(parameter);
                        }
                    }
                }
            }
            // Sorted with the default string comparer so that the combo lists the names
            // alphabetically.
            ListFilteredParameter = ListFilteredParameter.OrderBy(param => param.Definition.Name).ToList();
            return ListFilteredParameter;
        }

        /// <summary>
        /// Depends on selectedCartelCategory being set. It builds rows from every element type of
        /// that category, whether or not the type has placed instances.
        /// </summary>
        private List<ElementPCIforDataGrid> LookForFamilyTypeUsingCategory(Document doc) 
        {
            FilteredElementCollector collectorFamilyTypes = new FilteredElementCollector(doc);
            // WhereElementIsElementType keeps types only, so the combo lists family types and not
            // placed elements.
            collectorFamilyTypes.OfCategory((BuiltInCategory)selectedCartelCategory.Id.IntegerValue).WhereElementIsElementType();
            List<Element> allFamilyTypes = collectorFamilyTypes.ToList();

            // SYMBOL_FAMILY_NAME_PARAM gives the type's family name; for family "F1" and type "T2"
            // the row reads "F1 - T2".
            return allFamilyTypes.Select(f => new ElementPCIforDataGrid()
            {
                FamilyTypeId = f.Id,
                nameCombined = f.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() + " - " + f.Name
            }).ToList();
        }

        /// <summary>
        /// Gathers the distinct string values of every parameter whose name equals the given one,
        /// across all elements of the given categories, sorted with the default string comparer.
        /// </summary>
        private List<string> LookForAllParametersValue(Document doc, Parameter parameter, List<Category> listCategories)
        {
            List<string> ListFilteredParameterValue = new List<string>();
            HashSet<string> parameters = new HashSet<string>();

            foreach (Category category in listCategories )
            {
                FilteredElementCollector collectorFamilyInstances = new FilteredElementCollector(doc);
                // Only the category filter is applied, so every element of the category, types and
                // instances alike, is visited.
                collectorFamilyInstances.OfCategory((BuiltInCategory)category.Id.IntegerValue);

                foreach (Element element in collectorFamilyInstances) 
                {
                    ParameterSet parameterSet = element.Parameters;
                    foreach(Parameter param in parameterSet) 
                    {
                        // Matching by name merges parameters from different definitions that share
                        // a name.
                        if(param.Definition.Name == parameter.Definition.Name)
                        {
                            string newString = param.AsString();
                            // HashSet.Add returns false for a value already seen, so four elements
                            // holding "A", "A", "B", "A" add only "A" and "B".
                            if(parameters.Add(newString))
                            {
                                ListFilteredParameterValue.Add(newString);
                            }
                        }
                    }
                }
            }
            ListFilteredParameterValue = ListFilteredParameterValue.OrderBy(param => param).ToList();
            return ListFilteredParameterValue;
        }

        /// <summary>
        /// Works like LookForFamilyTypeUsingCategory but takes the category as an argument and sets
        /// IsChecked to false explicitly. The five grid tabs use it.
        /// </summary>
        private List<ElementPCIforDataGrid> LookForFamilyTypeElementPCIUsingCategory(Document doc, Category category)
        {
            FilteredElementCollector collectorFamilyTypes = new FilteredElementCollector(doc);
            // The cast relies on the category being one of the built-in ones that
            // FilterCategoriesSelection returns.
            collectorFamilyTypes.OfCategory((BuiltInCategory)category.Id.IntegerValue).WhereElementIsElementType();
            List<Element> allFamilyTypes = collectorFamilyTypes.ToList();

            // A new list of unchecked rows is built on every call, so choosing the category again
            // drops any ticks the user had made.
            return allFamilyTypes.Select(f => new ElementPCIforDataGrid()
            {
                FamilyTypeId = f.Id,
                nameCombined = f.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() + " - " + f.Name,
                IsChecked = false
            }).ToList();
        }
    }
}
