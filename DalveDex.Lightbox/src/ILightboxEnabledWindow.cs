/*
 * Contract for a window that shows message dialogs inside itself and reports when each dialog
 * opens and closes.
 */
using System;

namespace DalveDex.Lightbox {
    interface ILightboxEnabledWindow {

        void ShowLightbox(string message, string title, LightBoxDialogStyle style, string buttonText);
        event EventHandler<LightboxEventArgs> LightboxOpened;
        event EventHandler LightboxClosed;
    }
}
