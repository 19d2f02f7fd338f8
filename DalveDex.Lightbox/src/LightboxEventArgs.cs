/*
 * Event data carrying the style of the dialog that is opening.
 */
using System;

namespace DalveDex.Lightbox {
    public class LightboxEventArgs : EventArgs {

        public LightboxEventArgs(LightBoxDialogStyle style) {
            Style = style;
        }

        public LightBoxDialogStyle Style { get; private set; }
    }
}
