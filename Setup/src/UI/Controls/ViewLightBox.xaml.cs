/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Setup.UI.Controls
{
    public partial class ViewLightBox : UserControl
    {
        public ViewLightBox()
        {
            InitializeComponent();
        }
    }
}
