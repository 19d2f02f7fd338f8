using System.Windows.Controls;

namespace Setup.UI.Controls
{
    /// <summary>
    /// The progress panel, bound to ViewModelProgressbar: the bar while the removal runs, the
    /// checker in its place on the End view.
    /// </summary>
    public partial class ViewProgressbar : UserControl
    {
        public ViewProgressbar()
        {
            InitializeComponent();
        }
    }
}
