using System;
using System.Windows;
using System.Windows.Controls;

namespace ALBETRA;

public partial class ALBETRA_CeilingCenter_UserControl : UserControl
{
    public bool userButtonPressed = false;
    public event EventHandler CloseButtonClicked;

    /// <summary>
    /// Default step of 600 mm, matching the box's initial text.
    /// </summary>
    public double ceilingStep = 600;

    public ALBETRA_CeilingCenter_UserControl()
    {
        InitializeComponent();
    }

    private void MoveCeilingElementsButton_Click(object sender, RoutedEventArgs e)
    {
        userButtonPressed = true;
        // Close the window when the button is clicked
        CloseButtonClicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same parsing rules as the offset box, but for its lone minus sign: blank keeps the value,
    /// invalid input resets to "0" and so sets the step to 0.
    /// </summary>
    private void TextboxCeilingStepValue_TextChangedRight(object sender, TextChangedEventArgs e)
    {
        string userInput = textbox_ceilingStep.Text.ToLower();
        if (!string.IsNullOrWhiteSpace(userInput))
        {
            if (double.TryParse(userInput, out double value))
            {
                this.ceilingStep = value;
            }
            else
            {
                MessageBox.Show("Please, enter a valid number in mm", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                textbox_ceilingStep.Text = "0";
            }
        }
    }
}
