/*
 * Exposes the device names of a SerialPortManager, which is created and fills its device list
 * once, when the view model is constructed.
 */
using GalaSoft.MvvmLight;
using System.IO.Ports;
using ListenerBluetooth;

namespace JalraLio.ViewModel
{
    public sealed class SenderViewModel : ViewModelBase
    {

        private SerialPortManager _spManager;

        public SenderViewModel()
        {
            _spManager = new SerialPortManager();
            _spManager.InitilizeListOfDevices();
        }

        public string[] Devices
        {
            get
            {
                return _spManager.CurrentSerialSettings.DeviceNameCollection;
            }
        }

    }
}
