// Stand-in for the Bluetooth radio of 32feet.NET (InTheHand.Net.*), which no package registry serves here. It reports
// the devices named in the environment variable BLUETOOTH_DEVICES, as "NAME=ADDRESS" pairs separated by ';', and
// none when it is unset.
using System;
using System.Collections.Generic;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly string mAddress;

        public BluetoothAddress(string address)
        {
            mAddress = address.Replace(":", string.Empty).ToUpperInvariant();
        }

        public override string ToString()
        {
            return mAddress;
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public class ClassOfDevice
    {
        public string Device
        {
            get { return "Uncategorized"; }
        }

        public string MajorDevice
        {
            get { return "Uncategorized"; }
        }

        public string Service
        {
            get { return "None"; }
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(string name, BluetoothAddress address)
        {
            DeviceName = name;
            DeviceAddress = address;
            LastSeen = DateTime.Now;
            ClassOfDevice = new ClassOfDevice();
        }

        public string DeviceName { get; private set; }

        public bool Connected
        {
            get { return false; }
        }

        public BluetoothAddress DeviceAddress { get; private set; }

        public DateTime LastSeen { get; private set; }

        public DateTime LastUsed
        {
            get { return DateTime.MinValue; }
        }

        public ClassOfDevice ClassOfDevice { get; private set; }

        /// <summary>
        /// A reported device is in range, so it answers with the service asked for.
        /// </summary>
        public Guid[] GetServiceRecords(Guid service)
        {
            return new[] { service };
        }
    }

    public class BluetoothClient : IDisposable
    {
        /// <summary>
        /// Releases the radio handle; this stand-in holds none.
        /// </summary>
        public void Dispose()
        {
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo>();
            string list = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? string.Empty;
            foreach (string pair in list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                if (parts.Length == 2 && devices.Count < maxDevices)
                {
                    devices.Add(new BluetoothDeviceInfo(parts[0].Trim(), new BluetoothAddress(parts[1].Trim())));
                }
            }
            return devices.ToArray();
        }
    }
}
