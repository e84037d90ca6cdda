/*
 * Loads the patient list in a BackgroundWorker, binds it to a combo box, and caches it as JSON in
 * a per-user Data folder, which is used when the server cannot be reached. The constructor starts
 * the worker, and every Loaded event resets the UI and starts the worker again if it is idle.
 * DoWork sets _patientList and _response on a pool thread, and the completed handler acts on
 * _response on the UI thread. Typing in the search box builds a prefix that narrows the list. The
 * sync button checks the selection and the weight, saves them through Tools.rafSave and opens the
 * sync page, while a 20-second timer shows or hides the disconnect banner.
 */
#region

using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Services;
using System.ComponentModel;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using JalraLio.Tools;
using System.Text.RegularExpressions;
using System.Linq;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

#endregion

namespace JalraLio.View.Content
{
    public partial class PatientListContent : UserControl
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Holds the last dialog shown so that a caller can read its DialogResult after dlgWindow
        /// returns.
        /// </summary>
        private ModernDialog _Mdlg;
        private bool status;
        private List<Patient> _patientList = new List<Patient>();

        private PatientListService _getPatientList = new PatientListService();
        /// <summary>
        /// Written by getPatientList on the worker thread and read by worker_RunWorkerCompleted to
        /// decide between the server list, the cache and the login page.
        /// </summary>
        private HttpStatusCode _response;
        private float _weight;
        /// <summary>
        /// Running number given to each patient in server order, starting at 1.
        /// </summary>
        private int _count = 1;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
        /// changes the banner through Dispatcher.Invoke.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Search prefix built from keys in search_KeyDown, not the text box content.
        /// </summary>
        private string text_search = "";

        public PatientListContent()
        {
            InitializeComponent();

            // The interval is 20000 ms, so the connection is checked every 20 seconds. The timer
            // starts before the control is loaded.
            timer = new System.Timers.Timer();
            timer.Elapsed += timerEvent;
            timer.Interval = 20000;
            timer.Enabled = true;

            Loaded += PatientListWindow_Loaded;
            // The handlers must be attached before the first RunWorkerAsync, and initializeWorker
            // attaches them before it starts the worker.
            initializeWorker();
        }

        private bool canDelete = false;

        private void Cmb_KeyUp(object sender, KeyEventArgs e)
        {
            // Filters the combo box's default view on each key release. An empty text shows all
            // patients. Otherwise the match is an ordinal, case-sensitive Contains on FullName, so
            // "ann" does not match "Anna".
            var view = (CollectionView)CollectionViewSource.GetDefaultView(patientList.ItemsSource);

            view.Filter = o =>
            {
                if (string.IsNullOrEmpty(patientList.Text))
                {
                    return true;
                }
                if (((Patient)o).FullName.Contains(patientList.Text))
                {
                    return true;
                }

                return false;
            };

            view.Refresh();
        }

        private void VerifyInternetConnection()
        {
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                // Dispatcher.Invoke runs the change on the UI thread and blocks the caller until
                // it completes.
                this.Dispatcher.Invoke(() =>
                {
                    disconnect.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnect.Visibility = Visibility.Visible;
                });
            }
        }

        private void timerEvent(object source, ElapsedEventArgs e)
        {

            // Runs on a thread-pool thread every 20 seconds.
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnect.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnect.Visibility = Visibility.Visible;
                });
            }
        }

        private void Navigate(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before leaving, so no more elapsed callbacks run for this page.
            timer.Enabled = false;
            timer.Stop();
            var target = NavigationHelper.FindFrame("_top", this); NavigationService.NavigateTo("/View/TaskWindow.xaml", target);
        }

        /// <summary>
        ///     PatientListWindow_Loaded
        /// </summary>
        private void PatientListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load. It clears the search state and disables the inputs, and
            // worker_RunWorkerCompleted enables them again.
            timer.Enabled = true;
            text_search = "";
            patientList.SelectedIndex = -1;
            search.Text = "";
            search.IsEnabled = false;
            patientListProgress.Visibility = Visibility.Visible;
            selectedPatient.Content = "";
            patientList.IsEnabled = false;
            weight.Text = "";
            // If the worker is still busy from the constructor's run, no second run starts, and
            // the running one fills the list.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        ///     Init the Worker
        /// </summary>
        private void initializeWorker()
        {
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        ///     Worker do
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. The result and _response are handed to
            // worker_RunWorkerCompleted through fields, not through e.Result.
            _patientList = getPatientList();
        }

        /// <summary>
        ///     Get the Patient List
        /// </summary>
        private List<Patient> getPatientList()
        {
            var l = new List<Patient>();
            try
            {
                // The request is sent first. The connection check below then decides whether its
                // status code is trusted.
                var response = _getPatientList.PatientList(Tools.Tools.getToken());

                // When the machine is offline, the reply's status is replaced with RequestTimeout,
                // which makes the completed handler use the cache.
                if (Tools.Tools.CheckForInternetConnection(timer))
                {
                    _response = response.StatusCode;
                }
                else
                {
                    _response = HttpStatusCode.RequestTimeout;
                }

                if (Tools.Tools.IsSuccessful(response))
                {
                    // The response object is serialized and parsed again so that its Content can
                    // be read as a string through dynamic access. A binder or parse error is
                    // caught below as a timeout.
                    dynamic responseJson =
                        JObject.Parse(JsonConvert.SerializeObject(response));
                    // Content must be a JSON array. Children<JObject>() skips any element that is
                    // not an object.
                    JArray parsed = JArray.Parse((string)responseJson.Content);
                    _count = 1;
                    foreach (JObject root in parsed.Children<JObject>())
                    {
                        var p = new Patient();

                        p.Id = (string)root["id"];
                        // Count follows server order before sorting. For example, three patients
                        // get 1, 2 and 3, and after the sort by FirstName those numbers may no
                        // longer be in order.
                        p.Count = _count;
                        p.FirstName = (string)root["firstName"];
                        p.LastName = (string)root["lastName"];
                        p.MobileNumber = (string)root["mobileNumber"];
                        p.Email = (string)root["email"];
                        p.Adress = (string)root["address"];
                        p.birthDate = (string)root["birthDate"];
                        l.Add(p);
                        _count++;
                    }
                }
            }
            catch
            {
                // A request that throws, or a reply that cannot be read, counts as no connection,
                // so the cached list is shown.
                _response = HttpStatusCode.RequestTimeout;
            }
            // On failure or an unsuccessful status, the empty list is returned, still sorted by
            // FirstName.
            return l.OrderBy(item => item.FirstName).ToList();
        }

        private string birthDateFormatter(string val)
        {
            // Convert.ToDateTime parses with the current culture, and a null string gives
            // DateTime.MinValue.
            DateTime t = Convert.ToDateTime(val);

            var dtfi = new System.Globalization.CultureInfo(Tools.Tools.getCulture());
            // "d" is the short date pattern of the culture from Tools.getCulture, so the displayed
            // format follows that setting.
            return t.ToString("d", dtfi);
        }

        /// <summary>
        ///     Worker Completed
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            // The binding is cleared first, so if no case below rebinds it, the combo box stays
            // empty.
            patientList.DataContext = null;
            search.IsEnabled = true;
            patientListProgress.Visibility = Visibility.Hidden;
            patientList.IsEnabled = true;

            string json_cmbItems;

            // The cache is written before birth dates are reformatted, so the file keeps the raw
            // server values and formatting is applied again after loading it. Only a list the
            // server sent replaces it.
            if (_response == HttpStatusCode.OK && Tools.Tools.CheckForInternetConnection(timer))
            {
                json_cmbItems = JsonConvert.SerializeObject(_patientList.ToArray());
                // The Data\<email> folder must already exist, because File.WriteAllText does not
                // create directories.
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\patientList.json", json_cmbItems);
            }

            // Only three statuses are handled. Any other code, such as a server error, leaves the
            // list unbound and shows no message.
            switch (_response)
            {
                //Session expired
                case HttpStatusCode.Unauthorized:
                    timer.Enabled = false;
                    timer.Stop();
                    var target = NavigationHelper.FindFrame("_top", this);
                    // Navigates straight through GoToPage and leaves the NavigationService stack
                    // unchanged.
                    NavigationCommands.GoToPage.Execute("/View/AuthentificationWindow.xaml", target);
                    break;

                //Success
                case HttpStatusCode.OK:
                    if (_patientList.Count != 0)
                    {
                        foreach( Patient p in _patientList)
                        {
                            // Dates are reformatted in place, so _patientList holds display
                            // strings from here on, while the cache written above keeps the
                            // server's values.
                            p.birthDate = birthDateFormatter(p.birthDate);
                        }
                        patientList.DataContext = _patientList;
                    }
                    else
                    {
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_EMPTY);
                    }
                    break;

                //No Internet
                case HttpStatusCode.RequestTimeout:

                    // This case covers an offline machine and any exception thrown during the
                    // request or parsing.
                    if (File.Exists(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\patientList.json"))
                    {
                        List<Patient> cachedList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Patient>>(File.ReadAllText(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\patientList.json"));
                        // Replacing _patientList makes the search fall back to the cached patients
                        // when it shows the full list.
                        _patientList = cachedList;

                        if (cachedList.Count != 0)
                        {
                            foreach (Patient p in _patientList)
                            {
                                p.birthDate = birthDateFormatter(p.birthDate);
                            }
                            patientList.DataContext = _patientList;
                        }
                        else
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_EMPTY);
                        }
                    }
                    else
                    {
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_EMPTY);
                    }
                    break;
            }
            // The worker is disposed after each completion, including the first one started from
            // the constructor.
            Dispose();
        }

        /// <summary>
        ///     Worker ProgressChanged
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void dlgWindow(string title, string content)
        {
            // ShowDialog is modal, so the caller continues only after the dialog is closed.
            _Mdlg = new ModernDialog();
            _Mdlg.Title = title;
            _Mdlg.Content = new BBCodeBlock { BBCode = content };
            _Mdlg.Buttons = new Button[] { _Mdlg.OkButton };
            _Mdlg.ShowDialog();
        }

        /// <summary>
        /// The checks run in order: a patient is selected, a weight is entered, a device name is
        /// set, the weight format is valid and the weight is within limits. Only when all pass is
        /// the sync page opened.
        /// </summary>
        private void syncMeasurement_Click(object sender, RoutedEventArgs e)
        {
            if (selectedPatient.Content.ToString() == "")
            {
                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_SELECT);
            }
            else if (weight.Text == "")
            {
                dlgWindow(Resource.POPUP_TITLE, Resource.WEIGHT_REQUIRED);
            }
            else//Execute SyncWindow
            {
                if (Tools.Tools.getDeviceName() == "")
                {
                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                    // Only the OK button is offered, and a true result opens the Bluetooth
                    // settings page through NavigationService.
                    if (_Mdlg.DialogResult.Value)
                    {
                        timer.Enabled = false;
                        timer.Stop();
                        var target = NavigationHelper.FindFrame("_top", this);
                        NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml",target);
                    }
                }
                else
                {
                    if (weight.Text != "")
                    {
                        if (Tools.Tools.validWeight(weight.Text.ToString()) == false)
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_INVALID_WEIGHT);
                        }
                        else
                        {

                            // The limits are checked only after the format check has passed.
                            if (Tools.Tools.validLimitsWeight(weight.Text.ToString()) == false)
                            {
                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_WEIGHT_LIMITS);
                            }
                            else
                            {
                                    // Any earlier raf.ini for this user is deleted before rafSave
                                    // writes the new selection.
                                    if (File.Exists(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini"))
                                    {
                                        File.Delete(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini");
                                    }
                                    timer.Enabled = false;
                                    timer.Stop();
                                    // selectedPatient is filled from the selection in
                                    // setPatientName, so SelectedItem is set here. A decimal comma
                                    // becomes a dot, so "72,5" is saved as "72.5".
                                    Tools.Tools.rafSave(((Patient)patientList.SelectedItem).Id.ToString(), ((Patient)patientList.SelectedItem).FullName.ToString(), weight.Text.ToString().Replace(',', '.'));
                                    var target = NavigationHelper.FindFrame("_top", this);
                                    NavigationCommands.GoToPage.Execute("/View/SyncWindow.xaml", target);

                            }
                        }
                    }
                    else
                    {

                        // Same sequence as the validated branch: delete the old raf.ini, stop the
                        // timer, save, and open the sync page.
                        if (File.Exists(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini"))
                        {
                            File.Delete(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini");
                        }
                        timer.Enabled = false;
                        timer.Stop();
                        Tools.Tools.rafSave(((Patient)patientList.SelectedItem).Id.ToString(), ((Patient)patientList.SelectedItem).FullName.ToString(), weight.Text.ToString().Replace(',', '.'));
                        var target = NavigationHelper.FindFrame("_top", this);
                        NavigationCommands.GoToPage.Execute("/View/SyncWindow.xaml", target);

                    }
                }

            }
        }

        private void Dispose()
        {
            // Disposes the BackgroundWorker component. This private method is not an IDisposable
            // implementation.
            worker.Dispose();
        }

        private void patientList_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void setPatientName(object sender, SelectionChangedEventArgs e)
        {
            // With an empty list nothing changes. A cleared selection empties the label but leaves
            // the search text.
            if (patientList.Items.Count != 0)
            {
                if (patientList.SelectedItem != null)
                {
                    selectedPatient.Content = ((Patient)patientList.SelectedItem).FullName;
                    // Setting search.Text raises search_TextChanged, which uses text_search as it
                    // stands after the last key.
                    search.Text = ((Patient)patientList.SelectedItem).FullName;
                }
                else
                {
                    selectedPatient.Content = "";
                }
            }
        }

        /// <summary>
        /// text_search is built from the keys typed in search_KeyDown, not from the box text. Matching
        /// is a case-insensitive prefix on first, last or full name, and the first match is
        /// selected.
        /// </summary>
        private void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            var s = text_search.ToUpper();
            // Nothing is matched while the drop-down is open or no key has been typed since the
            // last reset.
            if (s != "" && !patientList.IsDropDownOpen)
            {
                if (!Keyboard.IsKeyDown(Key.Delete) && !Keyboard.IsKeyDown(Key.Back))
                {
                    List<Patient> selected_patient = new List<Patient>();
                    bool first = true;
                    foreach (Patient p in patientList.Items)
                    {
                        // A patient matches if the prefix starts the first, last or full name. For
                        // example, "SM" matches last name "Smith".
                        if (p.FirstName.ToUpper().ToString().StartsWith(s) || p.LastName.ToUpper().ToString().StartsWith(s) || p.FullName.ToUpper().ToString().StartsWith(s))
                        {
                            if (first)
                            {
                                patientList.Text = p.FullName.ToString();
                                patientList.SelectedItem = p;
                                search.Text = ((Patient)patientList.SelectedItem).FullName.ToString();
                                // Selects from just after the matched prefix to the end. For "JOHN
                                // SMITH" and prefix "SM", IndexOf gives 5, so the selection starts
                                // at 7, and the TextBox limits the length to the text.
                                search.Select(p.FullName.ToUpper().ToString().IndexOf(s) + s.Length, search.Text.Length); /*To put selected text from caret to end*/
                                first = false;
                            }
                            selected_patient.Add(p);


                        }

                    }
                    // The combo box then shows only the matches. When nothing matches, the full
                    // list is shown again.
                    if (selected_patient.Count > 0)
                    {
                        patientList.DataContext = selected_patient;
                    }
                    else
                    {
                        patientList.DataContext = _patientList;
                    }
                }
                else
                {
                    // While Delete or Backspace is held, the prefix is reset to the box text and
                    // the selection is cleared.
                    text_search = search.Text;
                    patientList.SelectedIndex = -1;
                }
            }
            // An empty box always restores the full list, whatever the branches above did.
            if (search.Text == "")
            {
                patientList.DataContext = _patientList;
            }
        }

        private void search_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            patientList.Focusable = true;
        }

        private void search_KeyDown(object sender, KeyEventArgs e)
        {
            // Letters, digits and the space bar add their character to the prefix; Return, Shift
            // and other keys add nothing, and Return is handled first and resets it.
            Regex rg = new Regex(@"^([\w\d]+[ ]?)+$");
            if (e.Key == Key.Return)
            {
                // Return copies the selected patient's full name into the box, closes the
                // drop-down and selects all of the text.
                if (patientList.SelectedIndex != -1)
                {
                    search.Text = ((Patient)patientList.SelectedItem).FullName.ToString();
                    patientList.IsDropDownOpen = false;
                    search.SelectAll();
                }
                text_search = "";
            }
            if (search.Text == "")
            {
                text_search = "";
            }
            // When the whole text is selected, as after Return, the next key starts a new prefix
            // instead of adding to the old one.
            if (search.SelectedText == search.Text)
            {
                text_search = "";
            }
            // Maps the key to its character: Space gives " ", D5 and NumPad5 give "5", and Key.A
            // gives "A". All other keys give "".
            string typed = e.Key == Key.Space ? " "
                : e.Key >= Key.D0 && e.Key <= Key.D9 ? (e.Key - Key.D0).ToString()
                : e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ? (e.Key - Key.NumPad0).ToString()
                : e.Key >= Key.A && e.Key <= Key.Z ? e.Key.ToString() : "";
            if (rg.IsMatch(e.Key.ToString()))
            {
                // KeyDown fires before the box text changes, so the prefix is already updated when
                // search_TextChanged reads it.
                text_search += typed;
            }
        }
    }
}
