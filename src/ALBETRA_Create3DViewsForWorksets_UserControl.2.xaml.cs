using System;
using System.Windows;
using System.Windows.Controls;

namespace ALBETRA;

public partial class ALBETRA_Create3DViewsForWorksets_UserControl : UserControl
{
    public string preFix = "";
    public string postFix = "";
    public bool userButtonPressed = false;
    public event EventHandler CloseButtonClicked;
    public ALBETRA_Create3DViewsForWorksets_UserControl()
    {
        InitializeComponent();
    }

    private void CreateWorksetsViewsButton_Click(object sender, RoutedEventArgs e)
    {
        userButtonPressed = true;
        // Close the window when the button is clicked
        CloseButtonClicked?.Invoke(this, EventArgs.Empty);
    }

    //Text changed evets

    private void TextboxprefixValue_TextChangedLeft(object sender, TextChangedEventArgs e)
    {
        preFix = textbox_prefix.Text.ToLower();
    }

    /// <summary>
    /// Lowercased like the prefix.
    /// </summary>
    private void TextboxpostfixValue_TextChangedRight(object sender, TextChangedEventArgs e)
    {
        postFix = textbox_postfix.Text.ToLower();
    }
}
