using System.Windows.Controls;

namespace Map.AddIn.WFS.Views
{
    /// <summary>
    /// The add-in's panel; its DataContext is the ConfigurationViewModel.
    /// </summary>
    public partial class WfsView : UserControl
    {
        public WfsView()
        {
            InitializeComponent();
        }
    }
}
