/*
 * Picks which icon a lightbox dialog shows beside its message text.
 */
namespace DalveDex.Lightbox {
    public enum LightBoxDialogStyle {
        Info,
        Success,
        Warning,
    }
}
