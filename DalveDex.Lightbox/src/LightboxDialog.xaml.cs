/*
 * Modal message dialog drawn inside a window. A constructor fills the heading, the message and the
 * style icon, and picks a one-button or two-button layout. ShowDiag then makes the dialog visible
 * and blocks its caller by pumping the dispatcher until a button, the close icon or ForceCancel
 * calls Close. Close stores the outcome in Successful and raises the hide flag that ShowDiag
 * polls, after which ShowDiag collapses the dialog and returns that outcome. The dialog starts
 * collapsed, so nothing shows until ShowDiag runs.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalveDex.Lightbox {
    /// <summary>
    /// Interaction logic for Lightbox.xaml
    /// </summary>
    public partial class LightboxDialog {

        /// <summary>
        /// Set by Close and polled by the ShowDiag loop; ShowDiag clears it on entry so a dialog
        /// can be shown again.
        /// </summary>
        private bool _hideRequest;
        /// <summary>
        /// True only when a default button closed the dialog; the close icon, the cancel button and
        /// ForceCancel all store false.
        /// </summary>
        public bool Successful { get; private set; }

        /// <summary>
        /// Lays the text out on one line in the current culture and font, and reports whether that
        /// line is wider than the TextBlock's Width property; for example, a 300-unit line in a
        /// 250-unit block counts as wrapped.
        /// </summary>
        private bool IsTextWrapped(TextBlock textBlock)
        {
            var formattedText = new FormattedText(
                textBlock.Text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                textBlock.Foreground);

            return (formattedText.Width > textBlock.Width);
        }

        /// <summary>
        /// Single-button layout with only the middle button visible; there is no close icon or
        /// cancel button, so the user can close it only with that button, which gives true.
        /// </summary>
        public LightboxDialog(string message, string title, LightBoxDialogStyle style, string buttonText)
            : this(message, title, style)
        {
            CloseIcon.Visibility = Visibility.Hidden;
            MiddleDefaultButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Hidden;
            RightDefaultButton.Visibility = Visibility.Hidden;
            MiddleDefaultButton.Content = buttonText;
        }

        /// <summary>
        /// Two-button layout: the close icon and the cancel button give false, the right default
        /// button gives true, and the middle button is hidden.
        /// </summary>
        public LightboxDialog(string message, string title, LightBoxDialogStyle style, string defaultButtonText, string cancelButtonText) : this(message, title, style)
        {
            CloseIcon.Visibility = Visibility.Visible;
            MiddleDefaultButton.Visibility = Visibility.Hidden;
            CancelButton.Visibility = Visibility.Visible;
            RightDefaultButton.Visibility = Visibility.Visible;
            CancelButton.Content = cancelButtonText;
            RightDefaultButton.Content = defaultButtonText;
        }

        /// <summary>
        /// Shared setup that runs before the body of either public constructor, which then chooses
        /// the buttons.
        /// </summary>
        private LightboxDialog(string message, string title, LightBoxDialogStyle style)
        {
            InitializeComponent();
            Visibility = Visibility.Collapsed;
            MessageTextBlock.Text = message;
            // Text that would run past the width is left-aligned, and text that fits on one line
            // is centered.
            MessageTextBlock.TextAlignment = IsTextWrapped(MessageTextBlock) ? TextAlignment.Left : TextAlignment.Center;
            HeadingTextBlock.Text = title;

            // A value outside the three named styles matches no case and sets no icon.
            switch (style)
            {
                case LightBoxDialogStyle.Info:
                    MessageIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/Info.png", UriKind.Absolute));
                    break;

                case LightBoxDialogStyle.Success:
                    MessageIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/Checker.png", UriKind.Absolute));
                    break;

                case LightBoxDialogStyle.Warning:
                    MessageIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/Warning.png", UriKind.Absolute));
                    break;
            }
        }


        /// <summary>
        /// The hover, leave and press handlers only swap the close icon's image; releasing the left
        /// button over it is what closes the dialog.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/WindowIcon_close_over.png", UriKind.Absolute));
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/WindowIcon_close.png", UriKind.Absolute));
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Image)sender).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lightbox;component/Resources/WindowIcon_close_click.png", UriKind.Absolute));
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing through the icon counts as a cancel.
            Close(false);
        }

        private void Close(bool success)
        {
            Successful = success;
            _hideRequest = true;
        }

        /// <summary>
        /// Blocks until Close runs or the dispatcher starts shutting down, then returns Successful;
        /// on a shutdown exit Successful keeps whatever it last held, which is false if Close never
        /// ran.
        /// </summary>
        public bool ShowDiag()
        {
            Visibility = Visibility.Visible;
            _hideRequest = false;

            while (!_hideRequest)
            {
                if ((Dispatcher.HasShutdownStarted) || (Dispatcher.HasShutdownFinished))
                {
                    break;
                }

                // it is #very# importent sure that the hole window is shutdown by the end of the programm, otherwise it stays in background and is not killable via taskmanager
                Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                // The empty delegate at Background priority returns only after queued
                // higher-priority work such as input and rendering has run, so the dialog's
                // buttons keep responding while this call blocks; the 20 ms sleep keeps the loop
                // from spinning the processor.
                Thread.Sleep(20);
            }

            // This only collapses the dialog; it stays in its parent's children.
            Visibility = Visibility.Collapsed;

            return Successful;
        }

        /// <summary>
        /// Lets code outside the dialog end a pending ShowDiag with a false result.
        /// </summary>
        public void ForceCancel()
        {
            Close(false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void MiddleDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void RightDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }
    }
}
