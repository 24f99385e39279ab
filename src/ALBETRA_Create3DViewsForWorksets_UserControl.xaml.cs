/*
 * Holds user-typed prefix and postfix text in public fields and, on the main button click, sets a
 * confirm flag then raises CloseButtonClicked for a subscriber to act on.
 */
using Autodesk.Revit.UI;

using Autodesk.Revit;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI.Selection;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ALBETRA
{
    public partial class ALBETRA_Create3DViewsForWorksets_UserControl : UserControl
    {
        // Default Settings
        public string preFix = "00-SUB-3D-000-";
        public string postFix = "";
        /// <summary>
        /// Stays false unless the main button was clicked, so a reader can tell confirmation apart
        /// from other ways of closing.
        /// </summary>
        public bool userButtonPressed = false;

        // Constructor - default main
        public ALBETRA_Create3DViewsForWorksets_UserControl()
        {
            InitializeComponent();
        }

        // Generic Events
        public event EventHandler CloseButtonClicked;
        private void PreFixValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            preFix = TextBox_PreFixValue.Text;
        }
        private void PostFixValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            postFix = TextBox_PostFixValue.Text;
        }
        private void MainFileButton_Click(object sender, RoutedEventArgs e)
        {
            userButtonPressed = true;
            // The flag is set before raising, so handlers already see it true.
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }

}
