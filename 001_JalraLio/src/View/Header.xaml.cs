/*
 * Implements the header bar of the window. It shows a badge with the number of measurements stored
 * locally, refreshed every 500 ms by a timer, and a context menu that is rebuilt on each click
 * with sync, settings, proxy, language, help, support and disconnect entries. The sync entry
 * starts a BackgroundWorker that sends each stored JSON file's entries to the server one at a
 * time. A file is deleted once all its entries are accepted; otherwise it is rewritten with the
 * entries that remain. When the worker finishes, the completion handler restores the header button
 * and then either shows a result dialog or, after an Unauthorized answer, goes to the
 * authentication page and stops the timer. Choosing a language sets the UI culture, saves it to
 * the INI config and reloads the physical-activity list on a second worker.
 */
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using JalraLio.Assets;
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Services;
using JalraLio.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalraLio.View {
    public partial class Header : UserControl {

        /// <summary>
        /// Holds the dialog most recently built by dlgWindow. It is replaced on every call, so it
        /// always refers to the latest popup.
        /// </summary>
        private ModernDialog _Mdlg;
        /// <summary>
        /// Runs doSynchronisation off the UI thread. Its handlers are attached once, in
        /// initializeWorker.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private NewMeasurementService _postNewMeasurement = new NewMeasurementService();
        private newMeasurement _NewMeasurement = new newMeasurement();
        private HttpStatusCode _response;
        private string ressoure = string.Empty;
        /// <summary>
        /// List of measurement files found by the last sync. The completion handler compares its
        /// length with _count to decide between the success and the failure dialog.
        /// </summary>
        private string[] _files = { };
        /// <summary>
        /// Number of files in the last sync whose entries were all accepted, so the file was
        /// deleted. It counts files, not measurements.
        /// </summary>
        private int _count;
        private newPatientService _newPatientService = new newPatientService();
        /// <summary>
        /// Set on the worker thread when the server answers Unauthorized. It is read and cleared on
        /// the UI thread in worker_RunWorkerCompleted, so it must stay false between syncs.
        /// </summary>
        private bool _unauthorized = false;
        private int save10 = 10;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why timerEvent
        /// marshals through the Dispatcher before it touches controls.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// The context menu built by the latest MenuContext call. syncLocalMeasurement closes it
        /// through this field, so the menu must have been opened at least once before that handler
        /// runs.
        /// </summary>
        private ContextMenu menu;
        public Header() {
            InitializeComponent();
            // The timer fires every 500 ms to keep the badge of pending measurements current. It
            // is re-enabled by each sync that has a connection and stopped on logout redirect or
            // when there is no connection.
            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(timerEvent);
            timer.Interval = 500;
            timer.Enabled = true;
            // Wires the worker handlers exactly once. A second call would subscribe DoWork twice
            // and run each sync twice.
            initializeWorker();
        }

        private void timerEvent(object sender, ElapsedEventArgs e) {
            // Invoke blocks the timer thread until the UI update finishes, because localCount may
            // only be touched on the dispatcher thread.
            Dispatcher.Invoke(() => {
                updateLocalCount();
            });
        }

        /// <summary>
        /// Shows the badge with the number of stored measurements and hides it when that number is
        /// zero. Hidden keeps the layout space, so the header does not shift when the badge
        /// appears. A negative count would also be shown as text.
        /// </summary>
        public void updateLocalCount() {
            if(Tools.Tools.getMeasurementCount() != 0) {
                localCount.Visibility = Visibility.Visible;
                localCount.Text = Tools.Tools.getMeasurementCount().ToString();
            }
            else {
                localCount.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Physical-activity list filled by setPAworker_DoWork and saved to disk in
        /// setPAworker_RunWorkerCompleted.
        /// </summary>
        List<PhysicalActivity> _ph = new List<PhysicalActivity>();
        private readonly BackgroundWorker setPAworker = new BackgroundWorker();

        /// <summary>
        /// Both workers report progress and support cancellation, but their ProgressChanged
        /// handlers are empty and nothing here cancels them.
        /// </summary>
        private void initializeWorker() {
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            setPAworker.DoWork += new DoWorkEventHandler(setPAworker_DoWork);
            setPAworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(setPAworker_RunWorkerCompleted);
            setPAworker.ProgressChanged += new ProgressChangedEventHandler(setPAworker_ProgressChanged);
            setPAworker.WorkerReportsProgress = true;
            setPAworker.WorkerSupportsCancellation = true;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
        }

        /// <summary>
        /// Runs on the UI thread after doSynchronisation returns. The button content and enabled
        /// state are restored first, so they recover on every path, including the Unauthorized one.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Adjust the content after the syncrhonisation.
            sync.Content = FindResource("menu");
            sync.IsEnabled = true;

            // If unauthorized go to authentification page.
            if(this._unauthorized) {
                // Navigates the top-level frame so that the whole window, and not just the content
                // area, shows the login page.
                ModernFrame _Frame = NavigationHelper.FindFrame("_top", this);
                NavigationService.NavigateTo("/View/AuthentificationWindow.xaml", _Frame);
                // The flag is cleared so the next sync, after a new login, starts unblocked. The
                // timer is stopped so the badge stops polling while logged out.
                _unauthorized = false;
                // Stop the timer.
                timer.Enabled = false;
                timer.Stop();
                return;
            }
            // Count the files uploded.
            if(this._count == this._files.Length) {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_SUCCESS, true);
            }
            else {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_FAIL, false);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so doSynchronisation must not touch controls. It only sets
        /// fields that the completion handler reads afterwards.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e) {
            this.doSynchronisation();
        }

        /// <summary>
        /// The argument is overwritten at once, so a fresh ContextMenu is built on every call. It
        /// is stored back into the field at the end.
        /// </summary>
        private void MenuContext(ContextMenu menu) {
            menu = new ContextMenu();
            StackPanel panel = new StackPanel();
            TextBlock Mtext = new TextBlock();
            Button Sync = new Button();
            MenuItem Support = new MenuItem();
            Separator _sep = new Separator();
            MenuItem Log_Out = new MenuItem();
            MenuItem settings = new MenuItem();
            MenuItem help = new MenuItem();

            // The sync button sits in a dock panel next to a hidden spinner. The panel is added to
            // the menu only when there is at least one stored measurement.
            DockPanel dok = new DockPanel();
            Spinner spinner = new Spinner();
            dok.LastChildFill = false;
            dok.HorizontalAlignment = HorizontalAlignment.Center;
            spinner.Visibility = Visibility.Hidden;
            spinner.Name = "spinner";
            dok.Children.Add(spinner);
            dok.Children.Add(Sync);
            Sync.HorizontalAlignment = HorizontalAlignment.Center;
            Sync.HorizontalContentAlignment = HorizontalAlignment.Center;
            Sync.Content = JalraLio.Resources.Resource.HEADER_BUTTON;
            Sync.Click += new RoutedEventHandler(syncLocalMeasurement);

            Mtext.TextAlignment = TextAlignment.Center;
            Mtext.HorizontalAlignment = HorizontalAlignment.Center;

            Support.Header = JalraLio.Resources.Resource.HEADER_SUPPORT;
            MenuItem language = new MenuItem();
            language.Header = JalraLio.Resources.Resource.LANGUAGE_SWITCHER;
            // The saved culture name is read from the CultureInfo section of BX.ini, so the
            // matching language entry can be shown checked.
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            string cultureInfo = ini.Read("CultureValue", "CultureInfo");

            // The first entry opens the language settings page through lang_switcher. Each entry
            // below stores its culture name in Tag and its position in TabIndex, and Lang_Switcher
            // saves both values.
            MenuItem all = new MenuItem(); all.Header = JalraLio.Resources.Resource.LANGUAGE_SWITCHER; all.Click += new RoutedEventHandler(lang_switcher); language.Items.Add(all); language.Items.Add(new Separator());
            MenuItem bg = new MenuItem(); bg.Header = "български"; bg.Click += new RoutedEventHandler(Lang_Switcher); bg.TabIndex = 0; bg.Tag = "bg-BG"; language.Items.Add(bg); if(cultureInfo == "bg-BG") { bg.IsChecked = true; }
            MenuItem es = new MenuItem(); es.Header = "Español"; es.Click += new RoutedEventHandler(Lang_Switcher); es.TabIndex = 1; es.Tag = "es-ES"; language.Items.Add(es); if(cultureInfo == "es-ES") { es.IsChecked = true; }
            MenuItem cs = new MenuItem(); cs.Header = "Čeština"; cs.Click += new RoutedEventHandler(Lang_Switcher); cs.TabIndex = 2; cs.Tag = "cs-CZ"; language.Items.Add(cs); if(cultureInfo == "cs-CZ") { cs.IsChecked = true; }
            MenuItem da = new MenuItem(); da.Header = "Dansk"; da.Click += new RoutedEventHandler(Lang_Switcher); da.TabIndex = 3; da.Tag = "da-DK"; language.Items.Add(da); if(cultureInfo == "da-DK") { da.IsChecked = true; }
            MenuItem de = new MenuItem(); de.Header = "Deutsch"; de.Click += new RoutedEventHandler(Lang_Switcher); de.TabIndex = 4; de.Tag = "de-DE"; language.Items.Add(de); if(cultureInfo == "de-DE") { de.IsChecked = true; }
            MenuItem et = new MenuItem(); et.Header = "Eesti"; et.Click += new RoutedEventHandler(Lang_Switcher); et.TabIndex = 5; et.Tag = "et-EE"; language.Items.Add(et); if(cultureInfo == "et-EE") { et.IsChecked = true; }
            MenuItem el = new MenuItem(); el.Header = "Ελληνικά"; el.Click += new RoutedEventHandler(Lang_Switcher); el.TabIndex = 6; el.Tag = "el-GR"; language.Items.Add(el); if(cultureInfo == "el-GR") { el.IsChecked = true; }
            MenuItem en = new MenuItem(); en.Header = "English"; en.Click += new RoutedEventHandler(Lang_Switcher); en.TabIndex = 7; en.Tag = "en-GB"; language.Items.Add(en); if(cultureInfo == "en-GB") { en.IsChecked = true; }
            MenuItem fr = new MenuItem(); fr.Header = "Français"; fr.Click += new RoutedEventHandler(Lang_Switcher); fr.TabIndex = 8; fr.Tag = "fr-FR"; language.Items.Add(fr); if(cultureInfo == "fr-FR") { fr.IsChecked = true; }
            MenuItem ga = new MenuItem(); ga.Header = "Gaeilge"; ga.Click += new RoutedEventHandler(Lang_Switcher); ga.TabIndex = 9; ga.Tag = "ga-IE"; language.Items.Add(ga); if(cultureInfo == "ga-IE") { ga.IsChecked = true; }
            MenuItem hr = new MenuItem(); hr.Header = "Hrvatski"; hr.Click += new RoutedEventHandler(Lang_Switcher); hr.TabIndex = 10; hr.Tag = "hr-HR"; language.Items.Add(hr); if(cultureInfo == "hr-HR") { hr.IsChecked = true; }
            MenuItem it = new MenuItem(); it.Header = "Italiano"; it.Click += new RoutedEventHandler(Lang_Switcher); it.TabIndex = 11; it.Tag = "it-IT"; language.Items.Add(it); if(cultureInfo == "it-IT") { it.IsChecked = true; }
            MenuItem lv = new MenuItem(); lv.Header = "Latviešu"; lv.Click += new RoutedEventHandler(Lang_Switcher); lv.TabIndex = 12; lv.Tag = "lv-LV"; language.Items.Add(lv); if(cultureInfo == "lv-LV") { lv.IsChecked = true; }
            MenuItem lt = new MenuItem(); lt.Header = "Lietuvių"; lt.Click += new RoutedEventHandler(Lang_Switcher); lt.TabIndex = 13; lt.Tag = "lt-LT"; language.Items.Add(lt); if(cultureInfo == "lt-LT") { lt.IsChecked = true; }
            MenuItem hu = new MenuItem(); hu.Header = "Magyar"; hu.Click += new RoutedEventHandler(Lang_Switcher); hu.TabIndex = 14; hu.Tag = "hu-HU"; language.Items.Add(hu); if(cultureInfo == "hu-HU") { hu.IsChecked = true; }
            MenuItem mt = new MenuItem(); mt.Header = "Malti"; mt.Click += new RoutedEventHandler(Lang_Switcher); mt.TabIndex = 15; mt.Tag = "mt-MT"; language.Items.Add(mt); if(cultureInfo == "mt-MT") { mt.IsChecked = true; }
            MenuItem nl = new MenuItem(); nl.Header = "Nederlands"; nl.Click += new RoutedEventHandler(Lang_Switcher); nl.TabIndex = 16; nl.Tag = "nl-NL"; language.Items.Add(nl); if(cultureInfo == "nl-NL") { nl.IsChecked = true; }
            MenuItem pl = new MenuItem(); pl.Header = "Polski"; pl.Click += new RoutedEventHandler(Lang_Switcher); pl.TabIndex = 17; pl.Tag = "pl-PL"; language.Items.Add(pl); if(cultureInfo == "pl-PL") { pl.IsChecked = true; }
            MenuItem pt = new MenuItem(); pt.Header = "Português"; pt.Click += new RoutedEventHandler(Lang_Switcher); pt.TabIndex = 18; pt.Tag = "pt-PT"; language.Items.Add(pt); if(cultureInfo == "pt-PT") { pt.IsChecked = true; }
            MenuItem ro = new MenuItem(); ro.Header = "Română"; ro.Click += new RoutedEventHandler(Lang_Switcher); ro.TabIndex = 19; ro.Tag = "ro-RO"; language.Items.Add(ro); if(cultureInfo == "ro-RO") { ro.IsChecked = true; }
            MenuItem sk = new MenuItem(); sk.Header = "Slovenčina"; sk.Click += new RoutedEventHandler(Lang_Switcher); sk.TabIndex = 20; sk.Tag = "sk-SK"; language.Items.Add(sk); if(cultureInfo == "sk-SK") { sk.IsChecked = true; }
            MenuItem sl_SI = new MenuItem(); sl_SI.Header = "Slovenščina"; sl_SI.Click += new RoutedEventHandler(Lang_Switcher); sl_SI.TabIndex = 21; sl_SI.Tag = "sl-SI"; language.Items.Add(sl_SI); if(cultureInfo == "sl-SI") { sl_SI.IsChecked = true; }
            MenuItem fi = new MenuItem(); fi.Header = "Suomi"; fi.Click += new RoutedEventHandler(Lang_Switcher); fi.TabIndex = 22; fi.Tag = "fi-FI"; language.Items.Add(fi); if(cultureInfo == "fi-FI") { fi.IsChecked = true; }
            MenuItem sv = new MenuItem(); sv.Header = "Svenska"; sv.Click += new RoutedEventHandler(Lang_Switcher); sv.TabIndex = 23; sv.Tag = "sv-SE"; language.Items.Add(sv); if(cultureInfo == "sv-SE") { sv.IsChecked = true; }
            MenuItem tr = new MenuItem(); tr.Header = "Türkçe"; tr.Click += new RoutedEventHandler(Lang_Switcher); tr.TabIndex = 24; tr.Tag = "tr-TR"; language.Items.Add(tr); if(cultureInfo == "tr-TR") { tr.IsChecked = true; }

            help.Header = JalraLio.Resources.Resource.SIDEBAR_HELP;
            help.Click += new RoutedEventHandler(Help);
            settings.Header = JalraLio.Resources.Resource.SIDEBAR_SETTINGS;
            settings.Click += new RoutedEventHandler(blutoothSettings);
            MenuItem proxy = new MenuItem(); proxy.Header = JalraLio.Resources.Resource.PROXY_CONFIGURATION; proxy.Click += new RoutedEventHandler(proxySetting);
            Support.Header = JalraLio.Resources.Resource.HEADER_SUPPORT;
            Support.Click += new RoutedEventHandler(contactUrl);
            Log_Out.Header = JalraLio.Resources.Resource.HEADER_DISCONNECT;
            Log_Out.Click += new RoutedEventHandler(disconnect);

            // More than one measurement uses the plural suffix, exactly one uses the singular
            // suffix, and zero shows the no-measurement text without the sync button. A negative
            // count matches no branch and leaves the panel empty.
            if(Tools.Tools.getMeasurementCount() > 1) {
                Mtext.Text = JalraLio.Resources.Resource.HEADER_HAS_MEASUREMENT_1 + Tools.Tools.getMeasurementCount().ToString() + JalraLio.Resources.Resource.HEADER_HAS_MEASUREMENT_2;
                panel.Children.Add(Mtext);
                panel.Children.Add(dok);
            }
            else if(Tools.Tools.getMeasurementCount() == 1) {
                Mtext.Text = JalraLio.Resources.Resource.HEADER_HAS_MEASUREMENT_1 + Tools.Tools.getMeasurementCount().ToString() + JalraLio.Resources.Resource.HEADER_HAS_MEASUREMENT_2_1;
                panel.Children.Add(Mtext);
                panel.Children.Add(dok);
            }
            else if(Tools.Tools.getMeasurementCount() == 0) {
                Mtext.Text = JalraLio.Resources.Resource.HEADER_HAS_NOT_MEASUREMENT_1 + JalraLio.Resources.Resource.HEADER_HAS_NOT_MEASUREMENT_2;
                panel.Children.Add(Mtext);
            }
            menu.Items.Add(panel);
            menu.Items.Add(_sep);
            menu.Items.Add(settings);
            menu.Items.Add(proxy);
            menu.Items.Add(language);
            menu.Items.Add(help);
            menu.Items.Add(Support);
            menu.Items.Add(Log_Out);
            // Opens the menu immediately, so the click that called MenuContext shows it without
            // any other binding.
            menu.IsOpen = true;
            this.menu = menu;
        }

        private void setPAworker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
        }

        /// <summary>
        /// Runs on the UI thread after getPA returns. The list is saved as JSON to
        /// PhysicalActivity.json in the current directory, replacing that file.
        /// </summary>
        private void setPAworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if(_ph != null) {
                var json = JsonConvert.SerializeObject(_ph);
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\PhysicalActivity.json", json);
            }
        }

        private void setPAworker_DoWork(object sender, DoWorkEventArgs e) {
            _ph = JalraLio.Tools.Tools.getPA();
        }

        /// <summary>
        /// Switches the live UI culture first, then saves the choice, both index and culture name,
        /// into BX.ini so MenuContext can show it checked and the value persists.
        /// </summary>
        private void Lang_Switcher(object sender, RoutedEventArgs e) {
            MenuItem item = sender as MenuItem;
            if(item != null) {
                Console.WriteLine("lang: " + item.ToString());
                Console.WriteLine("lang-tag: " + item.Tag.ToString());
                Infralution.Localization.Wpf.CultureManager.UICulture = new System.Globalization.CultureInfo(item.Tag.ToString());
                IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
                ini.Write("CultureIndex", item.TabIndex.ToString(), "CultureInfo");
                ini.Write("CultureValue", item.Tag.ToString(), "CultureInfo");
                // The physical-activity list is reloaded on the background worker, presumably for
                // the new culture. If a reload is already running, the click starts no second one.
                if(!setPAworker.IsBusy) {
                    setPAworker.RunWorkerAsync();
                } 
            }
            // Runs on every click, even when the sender is not a MenuItem.
            NewPatientWindow np = new NewPatientWindow();
            np.updateActLevel();
        }

        private void lang_switcher(object sender, RoutedEventArgs e) {
            ModernFrame c_Frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/Settings/LanguageSettings.xaml", c_Frame);
        }

        private void Menu_Click(object sender, RoutedEventArgs e) {
            this.MenuContext(menu);
        }

        private void memu_languge(object sender, MouseButtonEventArgs e) {

        }

        /// <summary>
        /// Picks a resource key by whether Tools.hasData reports stored data.
        /// </summary>
        private void SetMenu() {
            if(Tools.Tools.hasData()) {
                ressoure = "menuContentHasData";
            }
            else
                ressoure = "menuContent";
        }

        /// <summary>
        /// The token and the User section are removed only if a token key exists. Navigation to the
        /// login page happens in either case.
        /// </summary>
        private void disconnect(object sender, RoutedEventArgs e) {
            IniFile user = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\User.ini");
            if(user.KeyExists("Token", "UserToken")) {
                user.DeleteKey("Token", "UserToken");
                user.DeleteSection("User");
            }
            ModernFrame c_Frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/AuthentificationWindow.xaml", c_Frame);
        }
        /// <summary>
        /// Help, bluetoothSettings and proxySetting each navigate the top-level frame to a fixed
        /// page, as lang_switcher does.
        /// </summary>
        private void Help(object sender, RoutedEventArgs e) {
            ModernFrame c_Frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/HelpMeasurementWindow.xaml", c_Frame);
        }
        private void blutoothSettings(object sender, RoutedEventArgs e) {
            ModernFrame c_Frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml", c_Frame);
        }
        private void proxySetting(object sender, RoutedEventArgs e) {
            ModernFrame c_Frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/Settings/ProxySettings.xaml", c_Frame);
        }
        /// <summary>
        /// Opens the support contact page with the system's default handler for web links.
        /// </summary>
        private void contactUrl(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://www.vendor.example/nous-contacter/"));
        }
        /// <summary>
        /// When status is true, a second button opens the server's measurement list. Its label is
        /// plural when more than one file was synced: two files of one entry each give the plural
        /// label, while one file of five entries gives the singular label.
        /// </summary>
        private void dlgWindow(string title, string content, bool status) {
            this._Mdlg = new ModernDialog();
            if(status) {
                Button createBtn = new Button();
                createBtn.Click += new RoutedEventHandler(results_Click);
                if(this._count > 1) {
                    createBtn.Content = JalraLio.Resources.Resource.CHECK_MEASUREMENTS_RESULT;
                }
                else {
                    createBtn.Content = JalraLio.Resources.Resource.CHECK_MEASUREMENT_RESULT;
                }
                createBtn.Margin = new Thickness(10, 0, 0, 0);
                _Mdlg.Buttons = new Button[] { _Mdlg.OkButton, createBtn };
            }
            else {
                _Mdlg.Buttons = new Button[] { _Mdlg.OkButton };
            }
            _Mdlg.Title = title;
            _Mdlg.Content = new BBCodeBlock { BBCode = content };
            // ShowDialog is modal, so the calling handler pauses here until the user closes the
            // popup.
            _Mdlg.ShowDialog();
        }

        /// <summary>
        /// Builds the web app's measurement page address from BaseUrl in App.ini. The page count is
        /// set to deleted, the number of entries accepted in the last sync, and the user's token is
        /// appended to the query string.
        /// </summary>
        private void results_Click(object sender, RoutedEventArgs e) {
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            Process.Start(ini.Read("BaseUrl", "URL") +
                "#/app/patient-manager/measurements?measurementsIsFiltersVisible=false&measurementsPage=1&measurementsCount=" +
                    this.deleted.ToString() + "&measurementsSorting=%7B%22measurement.id%22:%22desc%22%7D&token=" +
                    Tools.Tools.getToken());
        }
        /// <summary>
        /// Number of entries the server accepted during the latest sync. It is reset at the start
        /// of each sync and used by results_Click.
        /// </summary>
        private int deleted = 0;
        private void doSynchronisation() {
            // Counters are reset here, on the worker thread, so the completion handler reports
            // only the current run.
            deleted = 0;
            this._count = 0;
            this._files = Tools.Tools.getFiles();
            foreach(string file in this._files) {
                // Each file holds a JSON array of pending entries. Entry 0 is always the next one
                // to send, so order within a file is kept.
                List<newMeasurement> measurements = JsonConvert.DeserializeObject<List<newMeasurement>>(File.ReadAllText(file));
                // The loop ends when the file's list is empty, when an entry is not accepted, or
                // when the server answers Unauthorized. Once _unauthorized is set, every remaining
                // file is skipped by this same check, and each one is rewritten unchanged.
                bool accepted = true;
                while(measurements.Count != 0 && !this._unauthorized && accepted) {
                    IRestResponse response;
                    // An entry that carries a newPatient goes to the patient service; any other
                    // entry goes to the measurement service. Both use the current token.
                    if(measurements[0].newPatient != null) {
                        response = _newPatientService.newPatient(measurements[0], Tools.Tools.getToken());
                    }
                    else {
                        response = _postNewMeasurement.postNewMeasurement(measurements[0], Tools.Tools.getToken());
                    }
                    switch(response.StatusCode) {
                        case HttpStatusCode.OK:
                            // The whole response object is serialized and parsed again so its
                            // Content string can be read. That string is then parsed as JSON and
                            // its status flag decides acceptance.
                            var details = JObject.Parse(JsonConvert.SerializeObject(response));
                            if((bool)JObject.Parse((string)details["Content"])["status"] == true) {
                                // An entry leaves the list only when the server answers OK and
                                // also reports status true. Any other answer leaves it at index 0
                                // and ends this file, so the entry is sent again on the next sync.
                                measurements.Remove(measurements[0]);
                                this.deleted++;
                            }
                            else {
                                accepted = false;
                            }
                            break;
                        // Unauthorized does not clear accepted, but the while check on
                        // _unauthorized stops this loop and every later one.
                        case HttpStatusCode.Unauthorized:
                            this._unauthorized = true;
                            break;
                        default:
                            accepted = false;
                            break;
                    }
                }
                // Example: a file with 3 entries where the first two are accepted and the third is
                // rejected is rewritten holding one entry. In that case deleted grows by 2 and
                // _count does not change, so the failure dialog follows.
                if(measurements.Count == 0) {
                    File.Delete(file);
                    this._count++;
                }
                else {
                    var json = JsonConvert.SerializeObject(measurements.ToArray());
                    File.WriteAllText(file, json);
                }
            }
        }
        /// <summary>
        /// Closes the menu before checking the connection, so the dialog or spinner is not hidden
        /// behind it.
        /// </summary>
        private void syncLocalMeasurement(object sender, RoutedEventArgs e) {
            menu.IsOpen = false;
            if(Tools.Tools.CheckForInternetConnection(this.timer)) {
                // Removing the handler before adding it keeps exactly one subscription, so the
                // badge is not updated twice per tick after repeated syncs.
                timer.Elapsed -= new ElapsedEventHandler(timerEvent);
                timer.Elapsed += new ElapsedEventHandler(timerEvent);
                timer.Interval = 500;
                // Re-enables the timer in case an earlier Unauthorized or offline path stopped it.
                timer.Enabled = true;
                // The header button shows the spinner and is disabled until
                // worker_RunWorkerCompleted restores the menu resource. If the worker is already
                // busy, no new run starts and that earlier run restores the button.
                sync.Content = this.FindResource("spinner");
                sync.IsEnabled = false;
                if(!worker.IsBusy) {
                    worker.RunWorkerAsync();
                }
            }
            else {
                // Without a connection nothing is sent. The timer is stopped, so the badge stays
                // frozen until a later sync with a connection restarts it.
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.DISCONNECT_MSG, false);
                timer.Enabled = false;
                timer.Stop();
            }
        }

        private void load(object sender, RoutedEventArgs e) {

        }
    }
}
