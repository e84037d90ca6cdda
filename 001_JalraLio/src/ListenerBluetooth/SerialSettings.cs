namespace ListenerBluetooth
{
    /// <summary>
    /// The port to listen on, and the serial ports present.
    /// </summary>
    public class SerialSettings
    {
        public string PortName { get; set; }

        public string[] DeviceNameCollection { get; set; }
    }
}
