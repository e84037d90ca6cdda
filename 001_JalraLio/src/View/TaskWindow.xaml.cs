using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View
{
    /// <summary>
    /// The home page: each button goes to the page in its Tag.
    /// </summary>
    public partial class TaskWindow : UserControl
    {
        public TaskWindow()
        {
            InitializeComponent();
        }

        private void Navigate(object sender, RoutedEventArgs e)
        {
            Tools.NavigationService.NavigateTo(((Button)sender).Tag, NavigationHelper.FindFrame("_top", this));
        }
    }
}
