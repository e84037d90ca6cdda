/*
 * Lists serial ports whose names start with BIA, XPERT or BIO and lets the user pair one of them
 * by saving its name, port and MAC address in the Bluetooth section of Config\BX.ini. Three
 * BackgroundWorkers do the slow work off the UI thread: one loads devices when the control is
 * built, one reloads them on request, and one finds the COM port for the chosen address. Each
 * completion handler runs back on the UI thread and rebuilds the list through updateDeviceList,
 * which shows a check image for the stored device. A click stores the row index and address in
 * fields, and the pairing worker and its completion handler read them later.
 */
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Tools;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using ListenerBluetooth;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View.Settings
{
    public partial class BluetoothSetting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Started once from initializeWorker and disposed in its own completion handler, so it is
        /// not reused after that.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly BackgroundWorker setDeviceworker = new BackgroundWorker();
        private readonly BackgroundWorker fetch_worker = new BackgroundWorker();
        public string Directoty { get; private set; }

        private System.Windows.Navigation.NavigationService service;

        /// <summary>
        /// Holds "Name | Address" text in the same order as the rows of devices.Items. The number
        /// at the end of each pair button's name indexes into this list.
        /// </summary>
        private List<string> _devices = new List<string>();

        /// <summary>
        /// Set by NewButton_Click before setDeviceworker starts, then read on the worker thread.
        /// </summary>
        private String _adress = String.Empty;
        /// <summary>
        /// Row chosen by the last pair click. setDeviceworker_RunWorkerCompleted uses it to index
        /// _devices, so it must stay valid until that handler runs.
        /// </summary>
        private int _index = -1;

        private SerialPortManager _spManager;
        private ModernDialog _Mdlg;

        public BluetoothSetting()
        {
            InitializeComponent();
            _spManager = new SerialPortManager();
            initializeWorker();
            Loaded += BT_config_Loaded;
        }

        private void BT_config_Loaded(object sender, RoutedEventArgs e)
        {
            Back_to.IsEnabled = true;
        }

        #region action
        /// <summary>
        /// Wires each worker's handlers and then starts the initial load. An exception from
        /// RunWorkerAsync is swallowed, so the list then stays empty until the user refreshes.
        /// </summary>
        private void initializeWorker()
        {
            setDeviceworker.DoWork += setDeviceworker_DoWork;
            setDeviceworker.RunWorkerCompleted += setDeviceworker_RunWorkerCompleted;
            setDeviceworker.ProgressChanged += setDeviceworker_ProgressChanged;
            setDeviceworker.WorkerReportsProgress = true;
            setDeviceworker.WorkerSupportsCancellation = true;

            fetch_worker.DoWork += fetch_worker_DoWork;
            fetch_worker.RunWorkerCompleted += fetch_worker_RunWorkerCompleted;
            fetch_worker.ProgressChanged += fetch_worker_ProgressChanged;
            fetch_worker.WorkerReportsProgress = true;
            fetch_worker.WorkerSupportsCancellation = true;

            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            if (!worker.IsBusy)
            {
                try
                {
                    worker.RunWorkerAsync();
                }
                catch (Exception)
                {
                }
            }
        }

        private void fetch_worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread after a manual refresh. It re-enables the refresh button and
        /// rebuilds the list from the refreshed port data.
        /// </summary>
        private void fetch_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            blockRefrech.Visibility = Visibility.Visible;
            bluetoothProgress.Visibility = Visibility.Hidden;
            fetchDevices.IsEnabled = true;
            updateDeviceList();
        }

        /// <summary>
        /// Runs off the UI thread, so it touches no controls. The tools' port list is refreshed
        /// before the manager's device list.
        /// </summary>
        private void fetch_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Tools.Tools.fetch_serial_coms();
            _spManager.InitilizeListOfDevices();
        }

        private void setDeviceworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called after the port lookup. The name and MAC are split out of the stored row text:
        /// "XPERT2 | 0A1B" gives "XPERT2" and "0A1B".
        /// </summary>
        private void setDeviceworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            // A failed lookup leaves no port, so the pairing error below is shown.
            if (e.Error != null)
            {
                _spManager.CurrentSerialSettings.PortName = "";
            }

            ini.Write("DeviceName", _devices[_index].ToString().Split('|')[0].Trim(), "Bluetooth");
            // The port is written even when it is empty, so the check below can read it back to
            // detect a failed pairing.
            ini.Write("DevicePort", _spManager.CurrentSerialSettings.PortName, "Bluetooth");
            ini.Write("DeviceMacAdress", _devices[_index].ToString().Split('|')[1].Trim(), "Bluetooth");

            WaitForPairMsg.Visibility = Visibility.Hidden;
            // Rebuilt before any error dialog is shown, so the check image or pair button reflects
            // the values just saved.
            updateDeviceList();
            bluetoothProgress.Visibility = Visibility.Hidden;
            fetchDevices.IsEnabled = true;

            if (ini.Read("DevicePort", "Bluetooth") == "")
            {
                dlgWindow(Resource.POPUP_TITLE, Resource.BLUETOOTH_SETTINGS_COUPLE_ERROR_1 + _devices[_index].ToString().Split('|')[0].Trim() + Resource.BLUETOOTH_SETTINGS_COUPLE_ERROR_2);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It looks up the COM port for the address saved by the click.
        /// </summary>
        private void setDeviceworker_DoWork(object sender, DoWorkEventArgs e)
        {
            setDeviceComPortDevice(_adress);
        }

        /// <summary>
        /// Shows a modal dialog with only an OK button. The call blocks until the user closes it.
        /// </summary>
        private void dlgWindow(string title, string content)
        {
            _Mdlg = new ModernDialog();

            _Mdlg.Title = title;
            _Mdlg.Content = new BBCodeBlock() { BBCode = content };
            _Mdlg.Buttons = new Button[] { _Mdlg.OkButton };
            _Mdlg.ShowDialog();
        }
        #endregion
        #region worker

        /// <summary>
        /// Initial load started from the constructor. It only fills the manager's device list; the
        /// UI is built in worker_RunWorkerCompleted.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_spManager != null)
            {
                _spManager.InitilizeListOfDevices();
            }
        }

        /// <summary>
        /// The three keys are removed before pairing starts. While the lookup runs, and if it
        /// fails, no device counts as paired.
        /// </summary>
        private void NewButton_Click(object sender, EventArgs e)
        {
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            ini.DeleteKey("DevicePort", "Bluetooth");
            ini.DeleteKey("DeviceName", "Bluetooth");
            ini.DeleteKey("DeviceMacAdress", "Bluetooth");

            WaitForPairMsg.BBCode = Resource.BLEUTOOTH_PAIR_MSG;
            WaitForPairMsg.Visibility = Visibility.Visible;
            bluetoothProgress.Width = 200;

            fetchDevices.IsEnabled = false;

            var button = sender as System.Windows.Controls.Button;
            button.IsEnabled = false;

            if (button != null)
            {
                // The index comes from the button name, for example "couple_3" gives 3.
                // updateDeviceList numbers buttons with the same counter it uses to append to
                // _devices.
                _index = int.Parse(button.Name.Split('_')[1]);
                bluetoothProgress.Visibility = Visibility.Visible;
                _adress = _devices[_index].ToString().Split('|')[1].Trim();

                // The IsBusy test stops a second pairing from starting while one is running, since
                // RunWorkerAsync throws on a busy worker.
                if (_adress != null && !setDeviceworker.IsBusy)
                {
                    setDeviceworker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// The back button is disabled first so repeated clicks do not start more navigations. The
        /// page goes back when history exists, otherwise it opens the task window in the top frame.
        /// </summary>
        private void Navigate(object sender, RoutedEventArgs e)
        {
            Back_to.IsEnabled = false;

            // determine the current frame
            IInputElement frame = NavigationHelper.FindFrame("_top", this);

            if (NavigationService.CanNavigateBack())
            {
                NavigationService.NavigateBack(frame);
            }
            else
            {
                NavigationService.NavigateTo("/View/TaskWindow.xaml", frame);
            }
        }

        /// <summary>
        /// Clears both the visible rows and _devices, then rebuilds them together so their indexes
        /// stay aligned.
        /// </summary>
        private void updateDeviceList()
        {
            devices.Items.Clear();
            _devices.Clear();

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            // Incremented only for ports that pass the prefix filter, so it equals the row's
            // position in _devices.
            int count = 0;

            try
            {
                if (Tools.Tools.get_serial_coms() != null)
                {
                    if (Tools.Tools.get_serial_coms().Count > 0)
                    {
                        foreach (Com com in Tools.Tools.get_serial_coms())
                        {
                            if (com != null)
                            {
                                if (com.Name.StartsWith("BIA") || com.Name.StartsWith("XPERT") || com.Name.StartsWith("BIO"))
                                {
                                    DockPanel p = new DockPanel();
                                    p.LastChildFill = false;

                                    System.Windows.Controls.Button couple = new System.Windows.Controls.Button();
                                    couple.Click += NewButton_Click;
                                    couple.Content = Resource.BLUETOOTH_SETTINGS_COUPLE;
                                    couple.Name = "couple_" + count;
                                    couple.Margin = new Thickness(0, 0, 10, 0);

                                    TextBlock device = new TextBlock();
                                    device.Text = com.Name + " | " + com.DeviceAdrr;
                                    device.Margin = new Thickness(0, 5, 0, 0);

                                    if (ini.KeyExists("DeviceMacAdress", "Bluetooth"))
                                    {
                                        // A check image replaces the pair button only when both
                                        // the MAC address and the port match the stored values. A
                                        // device stored with a different port is offered for
                                        // pairing again.
                                        if (com.DeviceAdrr == ini.Read("DeviceMacAdress", "Bluetooth") && com.DevicePort == ini.Read("DevicePort", "Bluetooth"))
                                        {
                                            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                                            img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Images/checked.png", UriKind.RelativeOrAbsolute));
                                            img.Margin = new Thickness(30, -2, 34, 0);
                                            p.Children.Add(img);
                                        }
                                        else
                                        {
                                            p.Children.Add(couple);
                                        }
                                    }
                                    else
                                    {
                                        p.Children.Add(couple);
                                    }

                                    p.Children.Add(device);
                                    devices.Items.Add(p);
                                    _devices.Add(com.Name + " | " + com.DeviceAdrr);
                                    count += 1;
                                }
                            }
                        }

                        // Clears the selection so no row stays highlighted after the rebuild.
                        devices.SelectedIndex = -1;
                    }
                    else
                    {
                        // When no ports are found, the error is shown and the whole Bluetooth
                        // section is removed, which drops any stored pairing.
                        dlgWindow(Resource.POPUP_TITLE, Resource.BLETOOTH_SETTINGS_ERROR);
                        ini.DeleteSection("Bluetooth");
                    }
                }
                else
                {
                    dlgWindow(Resource.POPUP_TITLE, Resource.BLETOOTH_SETTINGS_ERROR);
                    ini.DeleteSection("Bluetooth");
                }
            }
            catch (Exception ex)
            {
                // Any exception while the list is built is shown to the user in the dialog.
                dlgWindow(Resource.POPUP_TITLE, ex.Message);
            }
        }

        /// <summary>
        /// Finishes the initial load the same way a manual refresh does, then disposes the one-time
        /// worker.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            blockRefrech.Visibility = Visibility.Visible;
            bluetoothProgress.Visibility = Visibility.Hidden;
            fetchDevices.IsEnabled = true;
            updateDeviceList();
            Dispose();
        }

        private void Dispose()
        {
            worker.Dispose();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the pairing message and disables refresh until fetch_worker_RunWorkerCompleted
        /// enables it again. A click while the worker is busy does nothing.
        /// </summary>
        private void fetchDevices_Click(object sender, RoutedEventArgs e)
        {
            WaitForPairMsg.BBCode = "";
            bluetoothProgress.Width = 300;
            bluetoothProgress.Visibility = Visibility.Visible;
            fetchDevices.IsEnabled = false;

            if (!fetch_worker.IsBusy)
            {
                fetch_worker.RunWorkerAsync();
            }
        }

        private void selectedDevice(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion
        #region comport_manage
        /// <summary>
        /// Saves the looked-up port name in the manager's current settings, where
        /// setDeviceworker_RunWorkerCompleted reads it to write the ini file.
        /// </summary>
        void setDeviceComPortDevice(string adress)
        {
            _spManager.CurrentSerialSettings.PortName = _spManager.getDeviceComPortName(adress);
        }
        #endregion
    }
}
