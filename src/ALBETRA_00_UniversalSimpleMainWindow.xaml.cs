/*
 * Hosts any UserControl handed to it as the single child of MainContentContainer, in a window
 * sized by the caller, with its own close, minimize and maximize/restore buttons, left-button
 * dragging and a bottom-right grip. The constructor must assign ContentControl before
 * UpdateContent runs, since UpdateContent adds that property's value. For the three control types
 * that expose CloseButtonClicked the window subscribes, so pressing the control's action button
 * closes the host; any other control closes only through the window's own button.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;


namespace ALBETRA;

public partial class ALBETRA_00_UniversalSimpleMainWindow : Window
{
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool ReleaseCapture();

    private enum ResizeDirection
    {
        Left = 61441,
        Right = 61442,
        Top = 61443,
        Bottom = 61446,
        BottomRight = 61448
    }

    public ALBETRA_00_UniversalSimpleMainWindow(UserControl contentControl, double width, double height)
    {
        InitializeComponent();

        // Set the size of the window
        this.Width = width;
        this.Height = height;

        ContentControl = contentControl;

        // Update the window content
        UpdateContent();

        // Type checks run in order and at most one subscription is made; a control of any other
        // type gets no close hookup.
        if (ContentControl is ALBETRA_Create3DViewsForWorksets_UserControl worksetsViewsControl)
        {
            worksetsViewsControl.CloseButtonClicked += UserControl_CloseButtonClicked;
        }
        else if (ContentControl is ALBETRA_CeilingCenter_UserControl ceilingCenterControl)
        {
            ceilingCenterControl.CloseButtonClicked += UserControl_CloseButtonClicked;
        }
        else if (ContentControl is ALBETRA_Offset_Item_toSurface_UserControl offsetToSurfaceControl)
        {
            offsetToSurfaceControl.CloseButtonClicked += UserControl_CloseButtonClicked;
        }
    }
    public UserControl ContentControl { get; set; }

    private void UserControl_CloseButtonClicked(object sender, EventArgs e)
    {
        // Close the window when the button is clicked in the UserControl
        this.Close();
    }

    private void UpdateContent()
    {
        // Replace the window content with the specified UserControl
        MainContentContainer.Children.Clear();
        // Clearing first keeps exactly one hosted control even if this runs again.
        MainContentContainer.Children.Add(ContentControl);
    }

    private void Button_Close(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Button_Maximize(object sender, RoutedEventArgs e)
    {
        // Toggles: a maximized window is restored, and any other state, minimized included, is
        // maximized.
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void Button_Minimize(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// OverrideCursor applies to the whole application, so it is cleared when the pointer
    /// leaves the grip and every element shows its own cursor again.
    /// </summary>
    private void BorderAll_OnMouseLeave(object sender, MouseEventArgs e)
    {
        Mouse.OverrideCursor = null;
    }

    private void BorderSouthEast_OnMouseEnter(object sender, MouseEventArgs e)
    {
        // Set on entering the grip and cleared by BorderAll_OnMouseLeave; until that leave event
        // fires the cursor stays overridden for the whole application.
        Mouse.OverrideCursor = Cursors.SizeNWSE;
    }





    private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var element = sender as Visual;
        var source = PresentationSource.FromVisual(element) as HwndSource;

        // Passes the BottomRight value as wParam to the handle of the HwndSource that hosts the
        // clicked element.
        SendMessage(source.Handle, 274, (IntPtr)ResizeDirection.BottomRight, IntPtr.Zero);
    }
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove is only valid while the left button is down, hence the check.
        if (e.ChangedButton == MouseButton.Left)
            this.DragMove();
    }
    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        System.Diagnostics.Process.Start(e.Uri.ToString());
    }
}
