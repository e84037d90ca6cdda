/*
 * Event data for ChannelStatusChanged. BaseChannel fills it from the channel's Setting (Address,
 * ChannelType, CommParam) and sets IsOpened to true after opening and false after closing.
 */
using System;

namespace UIShell.CommService
{
    /// <summary>
    /// 通信事件。
    /// </summary>
    public class ChannelEventArgs : EventArgs
    {
        /// <summary>
        /// 通信物理地址，如COM1，203.0.113.1
        /// </summary>
        public string CommAddress { get; set; }
        /// <summary>
        /// 通信类型，如串口，TCP/IP
        /// </summary>
        public string CommType { get; set; }
        /// <summary>
        /// 通信参数，如COM1后带的特定通信参数
        /// </summary>
        public string CommParam { get; set; }
        /// <summary>
        /// true:打开通信端口。false:关闭通信端口
        /// </summary>
        public bool IsOpened { get; set; }

        /// <summary>
        /// Stores the arguments as given, with no checks; any of the strings may be null or empty.
        /// </summary>
        public ChannelEventArgs(string address, string type, string param, bool isOpen)
        {
            CommAddress = address;
            CommType = type;
            CommParam = param;
            IsOpened = isOpen;
        }

    }
}
