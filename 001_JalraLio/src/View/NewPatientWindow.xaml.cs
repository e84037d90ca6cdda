/*
 * A WPF form collects a new patient's names, birth date, sex, cup size, height, weight and
 * activity level, validates them and, when the configured Bluetooth device is found in range, runs
 * the device exchange on a BackgroundWorker. addNewPatient and Enter_KeyDown apply the same
 * validation chain, and only when it passes does setNewPatientData copy the form into _newPatient,
 * _bodyMeasurement and _physicalActivity and start the worker. worker_DoWork calls setNewPatient
 * off the UI thread and leaves its status in _response, which worker_RunWorkerCompleted reads back
 * on the UI thread. That handler either saves the entry, clears the form and opens the sync page,
 * or stores the entry locally or reports that no device answered. A 20-second timer polls internet
 * reachability and toggles a disconnect banner; it is stopped before navigating away or starting
 * the exchange and turned on again in the Loaded handler.
 */
using ListenerBluetooth;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLio.Model;
using JalraLio.Services;
using JalraLio.ViewModel;
using JalraLio.Resources;
using JalraLio.Tools;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;


namespace JalraLio.View
{
    /// <summary>
    /// Interação lógica para NewPatientWindow.xaml
    /// </summary>
    public partial class NewPatientWindow : UserControl
    {
        /// <summary>
        /// Holds the dialog last shown by dlgWindow, so callers can read its DialogResult after
        /// ShowDialog returns.
        /// </summary>
        private ModernDialog _Mdlg;
        /// <summary>
        /// Runs the device exchange; setNewPatient calls start, parsedataReceived and close on it
        /// in that order.
        /// </summary>
        private readonly NewMeasurementService _postNewMeasurement = new NewMeasurementService();
        private readonly newPatientService _newPatientService = new newPatientService();
        public ComboBox actLevel;
        /// <summary>
        /// Result of the last exchange; setNewPatient sets it to null first, so after a failed run
        /// it is non-null only if parsedataReceived had already returned.
        /// </summary>
        private newMeasurement _newMeasurement = new newMeasurement();
        private NewPatient _newPatient;
        private BodyMeasurement _bodyMeasurement;
        /// <summary>
        /// Reachability poll created in the constructor; stopped and restarted from several
        /// handlers.
        /// </summary>
        private System.Timers.Timer timer;
        private ModernWindow wnd;
        /// <summary>
        /// Single worker shared by every sync attempt; setNewPatientData checks IsBusy so only one
        /// exchange runs at a time.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Written by worker_DoWork on the worker thread and read by worker_RunWorkerCompleted once
        /// the work has finished.
        /// </summary>
        private HttpStatusCode _response;
        /// <summary>
        /// Activity level as a one-based string built from the combo box index, e.g. index 2 gives
        /// "3".
        /// </summary>
        private string _physicalActivity;
        private string _weight;
        private bool _status;
        /// <summary>
        /// Set to 1 while the activity help window is open and back to 0 when it closes, keeping
        /// that window to a single copy.
        /// </summary>
        private int help_count = 0;
        /// <summary>
        /// Parsed birth date for the age check; it keeps its previous value while the birth date
        /// text is empty.
        /// </summary>
        private DateTime birthDateFormatDate;
        /// <summary>
        /// Number of extra local saves worker_RunWorkerCompleted makes in its NotFound branch; set
        /// to 10 there and counted down to 0.
        /// </summary>
        private int save10 = 0;

        /// <summary>
        /// Wires the Loaded handler and the worker, starts the reachability timer and limits the
        /// birth date picker to between 110 and 4 years before today.
        /// </summary>
        public NewPatientWindow()
        {
            InitializeComponent();
            this.Loaded += NewPatientWindow_Loaded;
            this.initializeWorker();

            this.timer = new System.Timers.Timer();
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timerEvent);
            // 20000 ms, so the banner can lag the real connection state by up to 20 seconds.
            this.timer.Interval = 20000;
            this.timer.Enabled = true;

            DateTime dateNow = DateTime.Now;
            // These bounds match the 4 to 110 age range that the validation chains enforce.
            DateTime limitDateStart = dateNow.AddYears(-110);
            DateTime limitDateEnd = dateNow.AddYears(-4);
            this.birthDate.DisplayDateStart = limitDateStart;
            this.birthDate.DisplayDateEnd = limitDateEnd;
            // Exposes the activity level combo box to other code through the public actLevel
            // field.
            actLevel = this.activityLevel;
        }

        /// <summary>
        /// Replaces the main window's DataContext with a fresh copy of this form, its activity
        /// level cleared.
        /// </summary>
        public void updateActLevel()
        {
            // FirstOrDefault yields the first open window of type MainWindow.
            MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            NewPatientWindow newPatientWindow = new NewPatientWindow();
            newPatientWindow.activityLevel.Text = "";
            newPatientWindow.activityLevel.SelectedIndex = -1;
            // It is never shown, so its reachability polling is stopped.
            newPatientWindow.timer.Stop();
            mainWindow.DataContext = newPatientWindow;
        }
        /// <summary>
        /// Same reachability check and banner toggle as timerEvent, for calls outside the timer.
        /// </summary>
        private void VerifyInternetConnection()
        {
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                // disconnectMsg belongs to the UI thread, so the change is marshalled there with
                // Dispatcher.Invoke.
                Dispatcher.Invoke(new Action(() =>
                {
                    disconnectMsg.Visibility = Visibility.Hidden;
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    disconnectMsg.Visibility = Visibility.Visible;
                }));
            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread when no SynchronizingObject
        /// is set, which is why the banner change goes through Dispatcher.Invoke; Invoke waits
        /// until the UI thread has applied it.
        /// </summary>
        private void timerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    disconnectMsg.Visibility = Visibility.Hidden;
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    disconnectMsg.Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Hooks the three worker handlers and allows progress reports and cancellation; must run
        /// before any RunWorkerAsync.
        /// </summary>
        private void initializeWorker()
        {


            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;


            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Stops the reachability poll before leaving for the task page so it does not keep firing
        /// for this control.
        /// </summary>
        private void Navigate(object sender, RoutedEventArgs e)
        {
            timer.Enabled = false;
            timer.Stop();
            var frame = NavigationHelper.FindFrame("_top", this);
            Tools.NavigationService.NavigateTo("/View/TaskWindow.xaml", frame);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread because RunWorkerAsync is started from a UI handler, so it can
        /// touch controls directly.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Sets the count of extra saves the NotFound branch below makes.
            save10 = 10;
            this.spinner_Progress.Visibility = Visibility.Hidden;
            // Re-enables the sync button that setNewPatientData disabled before starting the
            // worker.
            this.syncNewMeasurement.IsEnabled = true;

            // setNewPatient returns only OK or NotFound, so these two cases cover every result of
            // the worker.
            switch (_response)
            {
                case HttpStatusCode.OK:
                    {
                        // Any existing raf.ini in the Data folder for the current e-mail, under
                        // the working directory, is deleted before the new patient data is saved.
                        if (File.Exists(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini"))
                        {
                            File.Delete(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini");
                        }
                        Tools.Tools.saveNewPatientData(_newMeasurement);
                        // Label in the form "firstName lastName | birthDate", with the birth date
                        // already hyphenated by setNewPatientData.
                        string tmp_patient = _newMeasurement.newPatient.firstName + " " + _newMeasurement.newPatient.lastName + " | " + _newMeasurement.newPatient.birthDate;
                        Tools.Tools.rafSave("0", tmp_patient, _newMeasurement.weight);
                        // The entry is dropped once saved, and the form is cleared for the next
                        // patient.
                        _newMeasurement = null;
                        this.athletic.IsChecked = false;
                        this.notAthletic.IsChecked = false;
                        this.activityLevel.IsEnabled = false;
                        this.women.IsChecked = false;
                        this.man.IsChecked = false;
                        this.patientFirstName.Text = "";
                        this.patientLastName.Text = "";
                        this.birthDate.Text = "";
                        this.height.Text = "";
                        this.weight.Text = "";
                        this.activityLevel.SelectedIndex = -1;
                        // The cup size controls are hidden again only when a cup size had been
                        // chosen.
                        if (this.cupSize.SelectedIndex != -1)
                        {
                            this.cupSize.SelectedIndex = -1;
                            this.cupSize.Visibility = Visibility.Hidden;
                            this.cup_size_label.Visibility = Visibility.Hidden;
                        }
                        var frame = NavigationHelper.FindFrame("_top", this);
                        // After a successful exchange the top frame goes to the sync page.
                        NavigationCommands.GoToPage.Execute("/View/SyncWindow.xaml", frame);

                        break;
                    }
                // setNewPatient maps any exception to NotFound, so every failure of the device
                // exchange comes here. An entry read before the failure is stored locally;
                // without one the user is told the analyser did not answer.
                case HttpStatusCode.NotFound:
                    {
                        // Because setNewPatient sets _newMeasurement to null first, a non-null
                        // entry here means parsedataReceived returned before a later step threw.
                        if(_newMeasurement != null && _newMeasurement.newPatient != null)
                        {
                            Tools.Tools.dataSave(_newMeasurement);
                            // With save10 at 10, dataSave runs once before the loop and ten times
                            // inside it, eleven calls in all, and save10 ends at 0.
                            while (save10 > 0)
                            {
                                Tools.Tools.dataSave(_newMeasurement);
                                save10--;
                            }
                            dlgWindow(Resource.POPUP_TITLE, Resource.SYNC_MEASUREMENT_LOCAL_STORAGE_ERROR);
                        }
                        else
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.SYNC_MEASUREMENT_NO_DEVICE);
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Runs on a thread pool thread, so the result is handed back through _response and not
        /// through controls.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            _response = this.setNewPatient();
        }

        /// <summary>
        /// Fires again whenever the control is shown, turning the poll back on after a handler has
        /// stopped it.
        /// </summary>
        void NewPatientWindow_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Enabled = true;
            Keyboard.Focus(patientLastName);
            syncNewMeasurement.IsEnabled = true;

            
        }

        /// <summary>
        /// Stops polling while the device exchange runs. Any exception from start,
        /// parsedataReceived or close returns NotFound, and the device is closed in that case too.
        /// </summary>
        private HttpStatusCode setNewPatient()
        {
            // Polling stays off after the exchange; in this class it is turned back on in
            // NewPatientWindow_Loaded.
            timer.Enabled = false;
            timer.Stop();
            // No entry from an earlier run may be stored if this one fails.
            _newMeasurement = null;
            try
            {
                _postNewMeasurement.start();
                // Passes the full name, the weight text, the body measurement, the activity string
                // and the patient collected by setNewPatientData, which must have run before the
                // worker starts.
                _newMeasurement = _postNewMeasurement.parsedataReceived(0, _newPatient.firstName + " " + _newPatient.lastName, _bodyMeasurement.weight, null, _bodyMeasurement, _physicalActivity, _newPatient);
                _postNewMeasurement.close();
                return HttpStatusCode.OK;
            }
            catch
            {
                // close is also called after a failure, including one thrown by start, before
                // NotFound is returned.
                _postNewMeasurement.close();
                return HttpStatusCode.NotFound;
            }
        }

        #region Define new patient actions

        /// <summary>
        /// The selection is cleared because setactivityLevel refills the list with other labels
        /// when the athletic choice changes.
        /// </summary>
        private void isNotAthletic(object sender, EventArgs e)
        {
            this.activityLevel.IsEnabled = true;
            this.activityLevel.SelectedIndex = -1;
        }

        private void isAthletic(object sender, EventArgs e)
        {
            this.activityLevel.IsEnabled = true;
            this.activityLevel.SelectedIndex = -1;
        }

        /// <summary>
        /// Hides the cup size controls but leaves their selection; setNewPatientData reads cup size
        /// only when the women option is checked.
        /// </summary>
        private void isMan(object sender, EventArgs e)
        {
            cupSize.Visibility = Visibility.Hidden;
            cup_size_label.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the cup size controls, which the validation chains require for women.
        /// </summary>
        private void isWomen(object sender, EventArgs e)
        {
            cupSize.Visibility = Visibility.Visible;
            cup_size_label.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows a modal dialog whose content is parsed as BBCode.
        /// </summary>
        private void dlgWindow(string title, string content)
        {
            _Mdlg = new ModernDialog();
            _Mdlg.Title = title;
            _Mdlg.Content = new BBCodeBlock
            {
                BBCode = content
            };
            // Only an OK button is offered, and ShowDialog blocks until the dialog is closed.
            _Mdlg.Buttons = new Button[] { _Mdlg.OkButton };
            _Mdlg.ShowDialog();
        }

        /// <summary>
        /// Copies the validated form into _newPatient, _bodyMeasurement and _physicalActivity, then
        /// looks for the configured device and, if it is in range, starts the worker.
        /// </summary>
        private void setNewPatientData()
        {
            _newPatient = new NewPatient();
            _bodyMeasurement = new BodyMeasurement();
            _newPatient.firstName = patientFirstName.Text.ToString();
            _newPatient.lastName = patientLastName.Text.ToString();
            // Slashes become hyphens, so a text shaped like dd/mm/yyyy is sent as dd-mm-yyyy.
            _newPatient.birthDate = birthDate.Text.ToString().Replace('/', '-');

            if (man.IsChecked == true)
            {
                _newPatient.gender = "Male";
            }
            else
            {
                if (women.IsChecked == true)
                {
                    _newPatient.gender = "Female";
                    // The cup size is taken from the selected item's Tag, not its displayed text.
                    if (cupSize.SelectedIndex > -1)
                        _bodyMeasurement.cupSize = ((ComboBoxItem)cupSize.SelectedItem).Tag.ToString();
                    else
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_CUP_SIZE_REQUIRED);
                }
            }

            if (athletic.IsChecked == true)
            {
                _newPatient.athletic = true;
                // Both lists in setactivityLevel hold five levels, so index 0 to 4 becomes "1" to
                // "5".
                _physicalActivity = (activityLevel.SelectedIndex + 1).ToString();
            }
            else
            {
                // If neither option is checked, _physicalActivity keeps its earlier value; both
                // validation chains require one to be checked first.
                if (notAthletic.IsChecked == true)
                {
                    _newPatient.athletic = false;
                    _physicalActivity = (activityLevel.SelectedIndex + 1).ToString();
                }
            }

            
            // Both the comma and the Arabic comma become a decimal point, e.g. "172,5" becomes
            // "172.5".
            _bodyMeasurement.height = height.Text.ToString().Replace(',', '.').Replace('،', '.');
            _bodyMeasurement.weight = weight.Text.ToString().Replace(',', '.').Replace('،', '.');
            // Disabled until the worker completes or one of the failure branches below enables it
            // again.
            syncNewMeasurement.IsEnabled = false;

            // BLE Scan thread
            if (!worker.IsBusy)
            {

                // startScan is called again for every access below, and its result is read as a
                // list of scanned entries.
                if (Tools.Tools.startScan() != null)
                {
                    Tools.Tools.startScan().Clear();
                    Tools.Tools.startScan();
                    if (Tools.Tools.startScan().Count > 0)
                    {
                        bool matched = false;
                        for (int i = 0; i < Tools.Tools.startScan().Count; i++)
                        {
                            // An entry matches when the configured device name is non-empty and
                            // the entry's DeviceName begins with it.
                            if(Tools.Tools.getDeviceName() != "" && Tools.Tools.startScan()[i].DeviceName.StartsWith(Tools.Tools.getDeviceName()))
                            {
                                matched = true;
                                // A matching entry that is out of range is reported as no device,
                                // and the sync button is enabled again.
                                if (Tools.Tools.IsInRange(Tools.Tools.startScan()[i]))
                                {
                                    this.spinner_Progress.Visibility = Visibility.Visible;
                                    try
                                    {
                                        // RunWorkerAsync throws InvalidOperationException if the
                                        // worker is already busy, as when a second matching entry
                                        // is in range; the empty catch drops that.
                                        worker.RunWorkerAsync();
                                    }
                                    catch (Exception) { }
                                    
                                }
                                else
                                {
                                    dlgWindow(Resource.POPUP_TITLE, Resource.SYNC_MEASUREMENT_NO_DEVICE);
                                    this.syncNewMeasurement.IsEnabled = true;
                                }
                            }
                        }
                        // Other devices in range are passed over; only when none matches is the
                        // user told that the device is not set.
                        if (!matched)
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                            this.syncNewMeasurement.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // No scanned entries: the device-not-set dialog is shown and, if it closes
                        // with a true result, the poll stops and the Bluetooth settings page
                        // opens.
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                        if (_Mdlg.DialogResult == true)
                        {
                            timer.Enabled = false;
                            timer.Stop();
                            var frame = NavigationHelper.FindFrame("_top", this);
                            Tools.NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml", frame);
                        }
                    }
                }
                else
                {
                    // startScan returned null, which is reported like an unset device.
                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                    this.syncNewMeasurement.IsEnabled = true;

                }

            }


        }

        /// <summary>
        /// Validates the form on a button click, in a fixed order; the first failed check shows its
        /// message and stops, and setNewPatientData runs only when all pass.
        /// </summary>
        private void addNewPatient(object sender, RoutedEventArgs e)
        {
            if(birthDate.Text != null && birthDate.Text != "")
            {
                // Convert.ToDateTime parses with the current culture, so the birth date text must
                // match that culture's date format.
                this.birthDateFormatDate = Convert.ToDateTime(birthDate.Text);
            }

            // An unset device name is checked before any field; a true dialog result leads to the
            // Bluetooth settings page.
            if (Tools.Tools.getDeviceName() == "")
            {
                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                if (_Mdlg.DialogResult == true)
                {
                    timer.Enabled = false;
                    timer.Stop();
                    var frame = NavigationHelper.FindFrame("_top", this);
                    Tools.NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml", frame);
                }
            } else
            {
                if (this.patientFirstName.Text != "")
                {
                    if (this.patientLastName.Text != "")
                    {
                        if (this.birthDate.Text != "" && this.birthDate.Text != null)
                        {
                            // Ages below 4 or above 110 are rejected, the same range the birth
                            // date picker offers.
                            if(Tools.Tools.GetAge(this.birthDateFormatDate) < 4 || Tools.Tools.GetAge(this.birthDateFormatDate) > 110)
                            {
                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_AGE_LIMITS);
                            }
                            else
                            {
                                if (this.height.Text != "")
                                {
                                    // Height is checked for format first and then for range, and
                                    // weight likewise below.
                                    if (!Tools.Tools.validHeight(this.height.Text.ToString()))
                                    {
                                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_INVALID_HEIGHT);
                                    }
                                    else
                                    {
                                        if (!Tools.Tools.validLimitsHeight(this.height.Text.ToString()))
                                        {
                                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_HEIGHT_LIMITS);
                                        }
                                        else
                                        {
                                            if (this.weight.Text != "")
                                            {
                                                if (!Tools.Tools.validWeight(this.weight.Text.ToString()))
                                                {
                                                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_INVALID_WEIGHT);
                                                }
                                                else
                                                {
                                                    if (!Tools.Tools.validLimitsWeight(this.weight.Text.ToString()))
                                                    {
                                                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_WEIGHT_LIMITS);
                                                    }
                                                    else
                                                    {
                                                        // One of the athletic options must be checked before
                                                        // an activity level is required.
                                                        if (this.athletic.IsChecked == true || this.notAthletic.IsChecked == true)
                                                        {
                                                            if (this.activityLevel.SelectedIndex > -1)
                                                            {
                                                                // Men need no cup size; women need one, and with
                                                                // neither option checked the gender message is
                                                                // shown.
                                                                if (this.man.IsChecked == true)
                                                                {
                                                                    setNewPatientData();
                                                                }
                                                                else
                                                                {
                                                                    if (this.women.IsChecked == true)
                                                                    {
                                                                        if (this.cupSize.SelectedIndex > -1)
                                                                            setNewPatientData();
                                                                        else
                                                                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_CUP_SIZE_REQUIRED);
                                                                    }
                                                                    else
                                                                    {
                                                                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_GENDER_REQUIRED);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_ACTIVITY_LEVEL_REQUIRED);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dlgWindow(Resource.POPUP_TITLE, Resource.ACTIVITY_LEVEL_REQUIRED);
                                                        }

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                dlgWindow(Resource.POPUP_TITLE, Resource.WEIGHT_REQUIRED);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    dlgWindow(Resource.POPUP_TITLE, Resource.HEIGHT_REQUIRED);
                                }
                            }
                        }
                        else
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_BIRTHDATE_REQUIRED);
                        }
                    }
                    else
                    {
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LASTNAME_REQUIRED);
                    }
                }
                else
                {
                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_FIRSTNAME_REQUIRED);
                }
            }
            
        }

        /// <summary>
        /// On the Return key, runs the same checks, in the same order and with the same messages,
        /// as addNewPatient, so a change to one chain needs the same change in the other.
        /// </summary>
        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (birthDate.Text != null && birthDate.Text != "")
                {
                    // Parsed before the device check, as in addNewPatient, so the age test below
                    // sees the current text.
                    this.birthDateFormatDate = Convert.ToDateTime(birthDate.Text);
                }

                if (Tools.Tools.getDeviceName() == "")
                {
                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_DEVICE_NOT_SET);
                    if (_Mdlg.DialogResult == true)
                    {
                        timer.Enabled = false;
                        timer.Stop();
                        var frame = NavigationHelper.FindFrame("_top", this);
                        Tools.NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml", frame);
                    }
                }
                else
                {
                    if (this.patientFirstName.Text != "")
                    {
                        if (this.patientLastName.Text != "")
                        {
                            if (this.birthDate.Text != "" && this.birthDate.Text != null)
                            {
                                if (Tools.Tools.GetAge(this.birthDateFormatDate) < 4 || Tools.Tools.GetAge(this.birthDateFormatDate) > 110)
                                {
                                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_AGE_LIMITS);
                                }
                                else
                                {
                                    if (this.height.Text != "")
                                    {
                                        if (!Tools.Tools.validHeight(this.height.Text.ToString()))
                                        {
                                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_INVALID_HEIGHT);
                                        }
                                        else if (!Tools.Tools.validLimitsHeight(this.height.Text.ToString()))
                                        {
                                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_HEIGHT_LIMITS);
                                        }
                                        else if (this.weight.Text != "")
                                        {
                                            if (!Tools.Tools.validWeight(this.weight.Text.ToString()))
                                            {
                                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LIST_INVALID_WEIGHT);
                                            }
                                            else if (!Tools.Tools.validLimitsWeight(this.weight.Text.ToString()))
                                            {
                                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_INVALID_WEIGHT_LIMITS);
                                            }
                                            else if (this.athletic.IsChecked == true || this.notAthletic.IsChecked == true)
                                            {
                                                if (this.activityLevel.SelectedIndex > -1)
                                                {
                                                    if (this.man.IsChecked == true)
                                                    {
                                                        setNewPatientData();
                                                    }
                                                    else
                                                    {
                                                        if (this.women.IsChecked == true)
                                                        {
                                                            if (this.cupSize.SelectedIndex > -1)
                                                                setNewPatientData();
                                                            else
                                                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_CUP_SIZE_REQUIRED);
                                                        }
                                                        else
                                                        {
                                                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_GENDER_REQUIRED);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_ACTIVITY_LEVEL_REQUIRED);
                                                }
                                            }
                                            else
                                            {
                                                dlgWindow(Resource.POPUP_TITLE, Resource.ACTIVITY_LEVEL_REQUIRED);
                                            }
                                        }
                                        else
                                        {
                                            dlgWindow(Resource.POPUP_TITLE, Resource.WEIGHT_REQUIRED);
                                        }
                                    }
                                    else
                                    {
                                        dlgWindow(Resource.POPUP_TITLE, Resource.HEIGHT_REQUIRED);
                                    }
                                }
                            }
                            else
                            {
                                dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_BIRTHDATE_REQUIRED);
                            }
                        }
                        else
                        {
                            dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_LASTNAME_REQUIRED);
                        }
                    }
                    else
                    {
                        dlgWindow(Resource.POPUP_TITLE, Resource.PATIENT_FIRSTNAME_REQUIRED);
                    }
                }


            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Refills the activity level combo box with five labels, from very low to very high,
        /// choosing the athletic set when the athletic option is checked.
        /// </summary>
        private void setactivityLevel(object sender, EventArgs e)
        {
            List<string> activityLevels = new List<string>();
            // The list that setPA returns is only counted and logged; the labels added below
            // depend on the athletic option alone.
            List<PhysicalActivity> tmp_pa = Tools.Tools.setPA();
            Console.WriteLine("setactivityLevel - itemsCount: " + tmp_pa.Count);

            if (tmp_pa.Count != 0)
            {
                // IsChecked is a bool?, so a null state does not equal false and falls to the
                // athletic labels.
                if (this.athletic.IsChecked == false)
                {
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_LOW);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_LOW);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_AVERAGE);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_HIGH);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_HIGH);
                }
                else
                {
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_LOW_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_LOW_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_AVERAGE_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_HIGH_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_HIGH_P);
                }
            } else
            {
                if (this.athletic.IsChecked == false)
                {
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_LOW);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_LOW);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_AVERAGE);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_HIGH);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_HIGH);
                }
                else
                {
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_LOW_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_LOW_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_AVERAGE_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_HIGH_P);
                    activityLevels.Add(Resource.ACTIVITY_LEVEL_VERY_HIGH_P);
                }
            }          
            
            // Assigning a new list replaces the items and drops any earlier selection, so the user
            // has to pick a level again.
            activityLevel.ItemsSource = activityLevels;

            activityLevel.IsEnabled = true;

        }
        #endregion
        
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }
        // show help window for physical activity levels
        private void Show_Help(object sender, RoutedEventArgs e)
        {
            // help_count keeps a second help window from opening while one is shown.
            if (help_count < 1)
            {
                // The help window is modeless, centred on screen and 920 by 730 in size.
                wnd = new ModernWindow
                {
                    Style = (Style)Application.Current.Resources["BlankWindow"],
                    Title = Resource.ACTIVITY_HELP_HEADER,
                    Width = 920,
                    Height = 730,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = new PhysicalActivityDetailsWindow()
                };

                // The Closed handler resets help_count so the help window can be opened again.
                wnd.Closed += help_window_closed;
                wnd.Show();

                help_count++;
            }
        }

        /// <summary>
        /// Lets Show_Help open a new help window once the current one is closed.
        /// </summary>
        private void help_window_closed(Object sender, EventArgs e)
        {
            help_count = 0;
        }

    }
}
