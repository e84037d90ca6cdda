using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View
{
    /// <summary>
    /// Logique d'interaction pour HelpMeasurementWindow.xaml
    /// </summary>
    public partial class HelpMeasurementWindow : UserControl
    {
        /// <summary>
        /// Current step, 1 to 4, matching the _N.xaml page the tabs start on.
        /// </summary>
        private int _count = 1;

        public HelpMeasurementWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uri next content
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Next(object sender, RoutedEventArgs e)
        {
            // Advances one step while below 4, otherwise disables the button. Reaching step 4
            // leaves Next enabled until one more click.
            if (_count < 4)
            {
                previous.IsEnabled = true;
                _count++;

                // Builds e.g. "/View/Content/_3.xaml" when _count is 3.
                helpTabs.SelectedSource = new Uri("/View/Content/_" + _count + ".xaml", UriKind.RelativeOrAbsolute);
                return;
            }

            next.IsEnabled = false;
        }

        /// <summary>
        /// Uri previous content
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Previous(object sender, RoutedEventArgs e)
        {
            // Same pattern as Next: step back while above 1; the click at step 1 disables
            // Previous.
            if (_count > 1)
            {
                next.IsEnabled = true;
                _count--;

                helpTabs.SelectedSource = new Uri("/View/Content/_" + _count + ".xaml", UriKind.RelativeOrAbsolute);
                return;
            }

            previous.IsEnabled = false;
        }

        private void patientList_Click(object sender, RoutedEventArgs e)
        {
            Tools.NavigationService.NavigateTo("/View/Content/PatientListContent.xaml", NavigationHelper.FindFrame("_top", this));
        }
    }
}
