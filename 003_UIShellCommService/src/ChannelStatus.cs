namespace UIShell.CommService
{
    /// <summary>
    /// 通信状态
    /// </summary>
    public enum ChannelStatus
    {
        /// <summary>
        /// 空闲
        /// </summary>
        Idel,
        /// <summary>
        /// 运行中
        /// </summary>
        Running
    }
}
