/*
 * Lets the user pick the interface language from a list. On load, the list selection is restored
 * from a stored index. Each selection change applies the chosen item's Tag as the UI culture, then
 * writes both the list index and that culture name to the CultureInfo section of Config\BX.ini.
 */
using JalraLio.Model;
using JalraLio.Tools;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Infralution.Localization.Wpf;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View.Settings
{
    /// <summary>
    /// Logique d'interaction pour LanguageSettings.xaml
    /// </summary>
    public partial class LanguageSettings : UserControl
    {
        public LanguageSettings()
        {
            InitializeComponent();
            this.Loaded += LanguageWindow_Loaded;
        }

        private void LanguageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the previously saved position in the list, as read by getCultureIndex.
            countrySelection.SelectedIndex = Tools.Tools.getCultureIndex();
        }

        // Switch resources language
        private void setCountry(object sender, SelectionChangedEventArgs e)
        {
            // The selected item's Tag must hold a culture name that CultureInfo accepts; otherwise
            // the constructor throws CultureNotFoundException before anything is written.
            CultureManager.UICulture = new System.Globalization.CultureInfo(((ListBoxItem) countrySelection.SelectedItem).Tag.ToString());
            // The path is built from the current working directory, not from the executable's
            // folder.
            IniFile MyIni = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            // Set selected culture index
            MyIni.Write("CultureIndex", countrySelection.SelectedIndex.ToString(), "CultureInfo");
            // Set selected culture value
            MyIni.Write("CultureValue", ((ListBoxItem) countrySelection.SelectedItem).Tag.ToString(), "CultureInfo");
        }
    }
}
