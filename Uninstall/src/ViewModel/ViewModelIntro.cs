/*
 * Holds the intro panel's visibility; setting Show raises a change notification so that the bound
 * panel updates.
 */
namespace Setup.ViewModel
{
    using System.Windows;
    using Setup.ControlService.CoreViewModel;

    internal class ViewModelIntro : WorkspaceViewModel
    {
        private Visibility show;

        public Visibility Show
        {
            get
            {
                return this.show;
            }

            set
            {
                this.show = value;
                this.OnPropertyChanged("Show");
            }
        }
    }
}
