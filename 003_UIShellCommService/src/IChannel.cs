using System;

namespace UIShell.CommService
{
    /// <summary>
    /// 通信通道(TCP, 串口, MODEM通道)接口
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// 当前使用的通信配置
        /// </summary>
        BaseSetting Setting { get; set; }
        /// <summary>
        /// 端口是否打开
        /// </summary>
        /// <returns>端口是否打开</returns>
        bool IsOpen();
        /// <summary>
        /// 打开通信端口
        /// </summary>
        void Open();
        /// <summary>
        /// 请求命令
        /// </summary>
        /// <param name="pBytes">要写入的字节数组</param>
        /// <param name="pResponse">请求命令之后是否有回复？True:是，False：否</param>
        /// <returns>返回的字节数组</returns>
        byte[] Request(byte[] pBytes, bool pResponse);
        /// <summary>
        ///等休眠完毕直接读取
        /// </summary>
        /// <returns>返回的字节数组</returns>
        byte[] Response();
        /// <summary>
        /// Request and Response set Running on entry and always set Idel in finally.
        /// </summary>
        ChannelStatus Status { get; set; }
        /// <summary>
        /// 终止通信
        /// </summary>
        void Abort();
        /// <summary>
        /// 通信参数改变事件
        /// </summary>
        event EventHandler<ChannelEventArgs> ChannelStatusChanged;
    }
}
