using System;
using UIShell.CommService;

namespace UIShell.ALService
{
    /// <summary>
    /// DTO
    /// </summary>
    public class DTO
    {
        /// <summary>
        /// 通讯类
        /// </summary>
        public IChannel Channel { get; set; }

        /// <summary>
        /// 请求对象
        /// </summary>
        public CHOICE RequestObj { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        public byte[] Time { get; set; }

        /// <summary>
        /// 是否发送消息广播
        /// </summary>
        public Boolean IsSendMessage { get; set; }

        /// <summary>
        /// 根据传入的字节数组，创建返回的数据对象
        /// </summary>
        public Func<byte[], Object> BytesToResponseObj { get; set; }

        /// <summary>
        /// 当Time是null时调用
        /// </summary>
        /// <param name="channel">通讯通道</param>
        /// <param name="choice">请求数据对象</param>
        /// <param name="func">根据传入的字节数组，创建返回的数据对象</param>
        /// <returns></returns>
        public static DTO NewDTONoTime(IChannel channel, CHOICE choice, Func<byte[], Object> func)
        {
            // Both factories set IsSendMessage to true; they differ only in whether Time is
            // supplied.
            DTO dto = new DTO();
            dto.Channel = channel;
            dto.RequestObj = choice;
            dto.Time = null;
            dto.IsSendMessage = true;
            dto.BytesToResponseObj = func;
            return dto;
        }

        /// <summary>
        /// 当Time不是null时调用
        /// </summary>
        /// <param name="channel">通讯通道</param>
        /// <param name="choice">请求数据对象</param>
        /// <param name="func">根据传入的字节数组，创建返回的数据对象</param>
        /// <param name="time">超时时间</param>
        /// <returns></returns>
        public static DTO NewDTOWithTime(IChannel channel, CHOICE choice, Func<byte[], Object> func, byte[] time)
        {
            DTO dto = new DTO();
            dto.Channel = channel;
            dto.RequestObj = choice;
            dto.Time = time;
            dto.IsSendMessage = true;
            dto.BytesToResponseObj = func;
            return dto;
        }
    }
}
