using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace ALBETRA;

public partial class ALBETRA_Offset_Item_toSurface_UserControl : UserControl
{
    public double offset_value = 0;
    public bool userButtonPressed = false;
    public bool chosenTypeFloor = false;
    public event EventHandler CloseButtonClicked;

    public ALBETRA_Offset_Item_toSurface_UserControl()
    {
        InitializeComponent();

        // The checkboxes act as a pair of radio buttons: checking one unchecks the other.
        // Unchecking both leaves the last mode in place, and the default is ceiling (false) to
        // match checkBoxCeiling starting checked.
        checkBoxCeiling.Checked += CheckBoxCeiling_Checked;
        checkBoxFloor.Checked += CheckBoxFloor_Checked;
    }

    private void CheckBoxCeiling_Checked(object sender, RoutedEventArgs e)
    {
        checkBoxFloor.IsChecked = false;
        chosenTypeFloor = false;
    }

    private void CheckBoxFloor_Checked(object sender, RoutedEventArgs e)
    {
        checkBoxCeiling.IsChecked = false;
        chosenTypeFloor = true;
    }


    private void MoveItemToSurfaceButton_Click(object sender, RoutedEventArgs e)
    {
        userButtonPressed = true;
        // Close the window when the button is clicked
        CloseButtonClicked?.Invoke(this, EventArgs.Empty);
    }


    //Text changed evets

    private void TextboxOffsetValue_TextChanged(object sender, TextChangedEventArgs e)
    {
        string userInput = textbox_offsetValue.Text.ToLower();
        // A lone minus sign starts a negative offset: like a blank box, it keeps the last value.
        if (!string.IsNullOrWhiteSpace(userInput) && userInput != "-")
        {
            if (double.TryParse(userInput, out double value))
            {
                this.offset_value = value;
            }
            else
            {
                MessageBox.Show("Please, enter a valid number in mm", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                textbox_offsetValue.Text = "0";
            }
        }
    }
}
