// Stands in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon (not served): the xmlns and type name the
// tray program uses, handing all work on to H.NotifyIcon.Wpf's TaskbarIcon.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// A tray icon. H.NotifyIcon shows an icon declared in resources only after ForceCreate, which
    /// Hardcodet's icon did not need; so it is created when first made visible.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        private bool _created;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && Visibility == Visibility.Visible && !_created)
            {
                _created = true;
                ForceCreate(false);
            }
        }
    }
}
