using System;
using System.IO.Ports;
using System.Management;
using JalraLio.Tools;

namespace ListenerBluetooth
{
    /// <summary>
    /// Listens to the analyser on the serial port of its Bluetooth link.
    /// </summary>
    public class SerialPortManager : IDisposable
    {
        private const int ReadTimeout = 20000;
        private SerialPort _serialPort;

        public SerialPortManager()
        {
            CurrentSerialSettings = new SerialSettings { PortName = string.Empty, DeviceNameCollection = new string[0] };
        }

        public SerialSettings CurrentSerialSettings { get; private set; }

        public event EventHandler<SerialDataEventArgs> NewSerialDataRecieved;

        /// <summary>
        /// Opens the port and returns once a whole frame, a line, has arrived or ReadTimeout has passed with nothing
        /// new; each piece of text read is raised through NewSerialDataRecieved.
        /// </summary>
        public void StartListening()
        {
            StopListening();
            _serialPort = new SerialPort(CurrentSerialSettings.PortName) { ReadTimeout = ReadTimeout };
            _serialPort.Open();
            char[] buffer = new char[256];
            try
            {
                while (true)
                {
                    string piece = new string(buffer, 0, _serialPort.Read(buffer, 0, buffer.Length));
                    if (NewSerialDataRecieved != null)
                    {
                        NewSerialDataRecieved(this, new SerialDataEventArgs(piece));
                    }
                    if (piece.IndexOf('\n') >= 0)
                    {
                        return;
                    }
                }
            }
            catch (TimeoutException)
            {
            }
        }

        public void StopListening()
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        public void InitilizeListOfDevices()
        {
            CurrentSerialSettings.DeviceNameCollection = SerialPort.GetPortNames();
        }

        /// <summary>
        /// The COM port of the Bluetooth device with this address, or an empty string when there is none.
        /// </summary>
        public string getDeviceComPortName(string address)
        {
            try
            {
                foreach (COMPortInfo info in COMPortInfo.GetCOMPortsInfo())
                {
                    if (info.com != null && string.Equals(info.device_adress, address, StringComparison.OrdinalIgnoreCase))
                    {
                        return info.com;
                    }
                }
            }
            catch (ManagementException)
            {
            }
            return string.Empty;
        }

        public void Dispose()
        {
            StopListening();
            if (_serialPort != null)
            {
                _serialPort.Dispose();
                _serialPort = null;
            }
        }
    }
}
