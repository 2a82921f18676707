/*
 * Code-behind for a user control whose content comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nokia.Media.VideoClient.Effects.Tilt
{
    public partial class TiltingContainer : UserControl
    {
        public TiltingContainer()
        {
            InitializeComponent();
        }
    }
}
