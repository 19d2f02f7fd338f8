using System.Windows.Controls;

namespace Setup.UI.Controls
{
    /// <summary>
    /// The intro panel; MainWindow binds its DataContext to ViewModelIntro and its Visibility to Show.
    /// </summary>
    public partial class ViewIntro : UserControl
    {
        public ViewIntro()
        {
            InitializeComponent();
        }
    }
}
