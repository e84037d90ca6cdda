using System;

namespace ListenerBluetooth
{
    public class SerialDataEventArgs : EventArgs
    {
        public SerialDataEventArgs(string data)
        {
            Data = data;
        }

        /// <summary>
        /// A piece of the text read from the port.
        /// </summary>
        public string Data { get; private set; }
    }
}
