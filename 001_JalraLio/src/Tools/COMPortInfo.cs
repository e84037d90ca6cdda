/*
 * Queries WMI on the local machine for Win32_SerialPort objects and turns each port into a
 * COMPortInfo. ProcessConnection supplies the connection options and the \root\CIMV2 scope. For
 * ports whose PNP device id contains "BTHENUM", the 12-character device address is taken from that
 * id and stored together with the port's DeviceID. Every other port, and any Bluetooth port whose
 * address is rejected, still adds an entry, but its fields are left null. Name is not set anywhere
 * in this code.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

#endregion

namespace JalraLio.Tools
{
    internal class COMPortInfo
    {
        /// <summary>
        ///     Name of the Device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     COM Name
        /// </summary>
        public string com { get; set; }

        /// <summary>
        ///     Device Adress
        /// </summary>
        public string device_adress { get; set; }

        /// <summary>
        ///     Get Serial Port connected
        /// </summary>
        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            var comPortInfoList = new List<COMPortInfo>();

            var options = ProcessConnection.ProcessConnectionOptions();
            var connectionScope = ProcessConnection.ConnectionScope(Environment.MachineName, options,
                @"\root\CIMV2");

            var objectQuery = new ObjectQuery("SELECT * FROM Win32_SerialPort");
            var comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery);

            var collection = comPortSearcher.Get();
            // The Select is lazy, so no WMI object is read until the foreach below enumerates it.
            // Each ManagementObject is disposed right after its DeviceID and PNPDeviceID are
            // copied into the anonymous object.
            var ports = collection.Cast<ManagementObject>().Select(s =>
            {
                using (s)
                    return new
                    {
                        DeviceID = s["DeviceID"],
                        PNPDeviceID = s["PNPDeviceID"]
                    };
            });

            // Disposes the searcher, the collection and each port's object once the lazily
            // evaluated query has been enumerated inside this block.
            using (comPortSearcher)
            using (collection)
            {
                foreach (var port in ports)
                {
                    var ComPortInfo = new COMPortInfo();
                    var stringPnpDeviceId = port.PNPDeviceID.ToString();
                    if (stringPnpDeviceId.Contains("BTHENUM"))
                    {
                        // The address sits in the fifth '&'-separated segment (index 4), before
                        // the first '_' in that segment.
                        var stringPnpDeviceIdAdress = stringPnpDeviceId.Split('&');
                        var stringPnpAdress = stringPnpDeviceIdAdress[4].Split('_');
                        var adress = stringPnpAdress[0];
                        // An address is accepted only if it is exactly 12 characters long and not
                        // all zeros.
                        if (adress.Length == 12 && adress != "000000000000")
                        {
                            ComPortInfo.device_adress = adress;
                            ComPortInfo.com = port.DeviceID.ToString();
                        }
                    }
                    // The entry is added even when no address was taken, so the list has one item
                    // per serial port that WMI reports.
                    comPortInfoList.Add(ComPortInfo);
                }
            }
            return comPortInfoList;
        }
    }
}
