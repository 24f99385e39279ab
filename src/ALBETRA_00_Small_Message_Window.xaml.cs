/*
 * Shows a small message window whose text comes from the constructor argument. That text is
 * wrapped in a data object used for data binding. Handlers let the user close, minimize or toggle
 * maximize, drag the window by its surface, resize it from a bottom-right grip with a matching
 * cursor, and open hyperlinks in a new process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Controls;

namespace ALBETRA
{
    /// <summary>
    /// Логика взаимодействия для ALBETRA_00_Small_Message_Window.xaml
    /// </summary>
    public partial class ALBETRA_00_Small_Message_Window : Window
    {
        /// <summary>
        /// Holds the text the window displays; an instance becomes the window's DataContext.
        /// </summary>
        private class Message
        {
            public string messageText { get; set; }

            public Message() { }
        }
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]public static extern bool ReleaseCapture();
        private enum ResizeDirection
        {
            Left = 0xF001,
            Right = 0xF002,
            Top = 0xF003,
            Bottom = 0xF006,
            BottomRight = 0xF008,
        }

        /// <summary>
        /// The DataContext is set before InitializeComponent, so bindings to messageText created
        /// while the markup loads already find the message object.
        /// </summary>
        public ALBETRA_00_Small_Message_Window(string messageText)
        { 
            Message message = new Message();
            message.messageText = messageText;
            DataContext= message;
            InitializeComponent();
        }

        private void Main_OK_Button_Click(object sender, RoutedEventArgs e)
        { 
            Close();
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles between Normal and Maximized; a minimized window also falls into the else branch
        /// and returns to Normal.
        /// </summary>
        private void Button_Maximize(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal) WindowState = WindowState.Maximized;
            else WindowState = WindowState.Normal;
        }

        private void Button_Minimize(object sender, RoutedEventArgs e)
        { 
            WindowState = WindowState.Minimized;
        }

        private void BorderAll_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application. Leaving the grip clears the
            // override, so every element shows its own cursor again.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Sets the application-wide resize cursor while the pointer is over the grip; the leave
        /// handler clears it again.
        /// </summary>
        private void BorderSouthEast_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeNWSE;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HwndSource hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            // Sends the window handle a message carrying the BottomRight value, so the system
            // carries out the drag-resize rather than WPF code.
            SendMessage(hwndSource.Handle, 0x112, (IntPtr)ResizeDirection.BottomRight, IntPtr.Zero);
        }

        /// <summary>
        /// DragMove needs the left button to be down, which the ChangedButton check ensures before
        /// calling it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's URI is handed to a new process as the name of what to start.
            var psi = new ProcessStartInfo(e.Uri.ToString());
            Process.Start(psi);
        }
    }

}
