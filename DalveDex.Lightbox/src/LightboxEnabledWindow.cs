/*
 * Window base class that shows message dialogs as overlays inside the window itself. Each request
 * is pushed onto a stack, and ShowLightboxes pops the requests and shows them one at a time. On
 * first use it wraps the window content in a Grid, then dims that content with a black layer and
 * blocks in the dialog's ShowDiag until the dialog closes. ShowDiag keeps the dispatcher running,
 * so a request made while a dialog is open is only queued and shown after that dialog closes,
 * newest first. LightboxOpened and LightboxClosed bracket each dialog, and any callback gets the
 * result afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalveDex.Lightbox {
    public class LightboxEnabledWindow : Window, ILightboxEnabledWindow {

        protected Grid MasterGrid;
        protected Grid BlackoutGrid;
        /// <summary>
        /// Non-null exactly while a dialog is on screen; ShowLightboxes checks it so that a request
        /// made meanwhile is only queued.
        /// </summary>
        protected LightboxDialog CurrentLightboxDialog;
        /// <summary>
        /// Last in, first out: if B and then C are requested while A is open, C is shown before B
        /// once A closes.
        /// </summary>
        private readonly Stack<Lightbox> _lightboxes = new Stack<Lightbox>();
        
        public event EventHandler<LightboxEventArgs> LightboxOpened;
        protected virtual void OnLightboxOpened(LightboxEventArgs e) {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null handler to invoke.
            EventHandler<LightboxEventArgs> handler = LightboxOpened;
            if (handler != null) {
                handler(this, e);
            }
        }

        public event EventHandler LightboxClosed;
        protected virtual void OnLightboxClosed() {
            EventHandler handler = LightboxClosed;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// encapsulate the original content in a grid and add the lightboxElements to this grid
        /// </summary>
        protected void CreateNewRoot() {
            var oldContent = Content;

            MasterGrid = new Grid();
            // Clearing Content first detaches the old element from the window before it becomes a
            // child of the grid, since a WPF element can have only one logical parent.
            Content = null;
            Content = MasterGrid;

            if (oldContent != null) { MasterGrid.Children.Add((UIElement)oldContent); }

            // Added after the old content so it draws on top of it; an opacity of 0.6 dims the
            // window without hiding it, and the layer stays collapsed until a dialog opens.
            BlackoutGrid = new Grid { Background = new SolidColorBrush(Colors.Black), Opacity = 0.6, Visibility = Visibility.Collapsed };
            MasterGrid.Children.Add(BlackoutGrid);
        }

        public void ShowLightbox(string message, string title, LightBoxDialogStyle style, string buttonText) {
            // Passing null cancel text selects the single-button dialog, and with no callback the
            // result is dropped.
            ShowLightboxQuestion(message, title, style, buttonText, null, null);
        }
        /// <summary>
        /// A null cancelButtonText selects the single-button dialog; callback may be null.
        /// </summary>
        public void ShowLightboxQuestion(string message, string title, LightBoxDialogStyle style, string defaultButtonText, string cancelButtonText, Action<bool> callback) {
            // If no dialog is open, this call blocks until every queued dialog has closed;
            // otherwise it only queues the request and returns.
            _lightboxes.Push(new Lightbox(message, title, style, defaultButtonText, cancelButtonText, callback));
            ShowLightboxes();
        }

        private void ShowLightboxes() {
            if (CurrentLightboxDialog != null) {
                // A dialog is already showing, and its loop further up the call stack will pop the
                // new request.
                return;
            }

            // if the root of the xaml is not an grid (like a control) - we have to create a new root 
            if (MasterGrid == null) {
                CreateNewRoot();
            }


            while (_lightboxes.Count > 0) {
                var lightbox = _lightboxes.Pop();
                OnLightboxOpened(new LightboxEventArgs(lightbox.Style));

                // A hidden window is shown for the dialog and hidden again afterwards, so this
                // works even before the window has been displayed.
                bool visibilityWasHidden = !IsVisible;
                if (visibilityWasHidden) {
                    Show();
                }
                Focus();

                // A null cancel text picks the single-button layout; any other value, including an
                // empty string, gives the two-button layout.
                CurrentLightboxDialog = lightbox.CancelButtonText == null
                                            ? new LightboxDialog(lightbox.Message, lightbox.Title, lightbox.Style, lightbox.DefaultButtonText)
                                            : new LightboxDialog(lightbox.Message, lightbox.Title, lightbox.Style, lightbox.DefaultButtonText, lightbox.CancelButtonText);

                // Added last, so it sits above both the original content and the dimming layer.
                MasterGrid.Children.Add(CurrentLightboxDialog);
                BlackoutGrid.Visibility = Visibility.Visible;

                bool result = CurrentLightboxDialog.ShowDiag();


                MasterGrid.Children.Remove(CurrentLightboxDialog);
                BlackoutGrid.Visibility = Visibility.Collapsed;
                // Cleared before the callback runs, so a callback that requests another lightbox
                // starts its own nested loop straight away instead of only queueing.
                CurrentLightboxDialog = null;

                if (visibilityWasHidden) {
                    Hide();
                }
                OnLightboxClosed();

                // The callback runs after cleanup and after LightboxClosed, so the window is back
                // in its earlier state when the callback sees the result.
                if (lightbox.Callback != null) {
                    lightbox.Callback(result);
                }
            }
        }

        /// <summary>
        /// Immutable record of one queued request, holding everything needed to build its dialog
        /// later.
        /// </summary>
        private class Lightbox {
            public string Message { get; private set; }
            public string Title { get; private set; }
            public LightBoxDialogStyle Style { get; private set; }
            public string DefaultButtonText { get; private set; }
            public string CancelButtonText { get; private set; }
            public Action<bool> Callback { get; private set; }

            public Lightbox(string message, string title, LightBoxDialogStyle style, string defaultButtonText, string cancelButtonText, Action<bool> callback) {
                Message = message;
                Title = title;
                Style = style;
                DefaultButtonText = defaultButtonText;
                CancelButtonText = cancelButtonText;
                Callback = callback;
            }
        }
    }
}
