/*
 * Holds the progress panel's bindable state. FinishedValue receives the worker's percentage from 0
 * to 100, while the panel and its checker start collapsed until MainWindow shows them.
 */
namespace Setup.ViewModel
{
    using System.Windows;
    using Setup.ControlService.CoreViewModel;

    internal class ViewModelProgressbar : WorkspaceViewModel
    {
        private int finishedValue;

        /// <summary>
        /// Made visible when the Progressbar layout starts; End never collapses it.
        /// </summary>
        private Visibility show = Visibility.Collapsed;

        private Visibility checkerVisibility = Visibility.Collapsed;

        /// <summary>
        /// Has no initializer, so the bar starts Visible, the Visibility default, and is collapsed
        /// when the End layout shows the checker.
        /// </summary>
        private Visibility progressVisibility;

        public int FinishedValue
        {
            get
            {
                return this.finishedValue;
            }

            set
            {
                this.finishedValue = value;
                this.OnPropertyChanged("FinishedValue");
            }
        }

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

        public Visibility CheckerVisibility
        {
            get
            {
                return this.checkerVisibility;
            }

            set
            {
                this.checkerVisibility = value;
                this.OnPropertyChanged("CheckerVisibility");
            }
        }

        public Visibility ProgressbarVisibility
        {
            get
            {
                return this.progressVisibility;
            }

            set
            {
                this.progressVisibility = value;
                this.OnPropertyChanged("ProgressbarVisibility");
            }
        }
    }
}
