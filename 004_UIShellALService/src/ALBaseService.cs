/*
 * Abstract base for services that ALManager registers under their ALType. Subclasses implement
 * get, set and action operations on a DTO and report progress through the MessageSend event.
 */
using System;

namespace UIShell.ALService
{
    public abstract class ALBaseService
    {
        #region <<<<<委托定义>>>>>
        public delegate void MessageEventHandler(MessageType pType, string pMessage);

        #endregion

        #region <<<<<事件定义>>>>>
        /// <summary>
        /// 声明事件       
        /// </summary>
        public event MessageEventHandler MessageSend;
        #endregion

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="pMessage"></param>
        protected void SendMessage(MessageType pType, string pMessage)
        {
            // Raising is skipped when no handler is subscribed, so sending without listeners does
            // nothing.
            if (MessageSend!=null)
            {
                MessageSend(pType, pMessage);
            }
        }

        #region <<<<<抽象方法定义>>>>>
        public abstract Object GetService(DTO dto);

        public abstract Object SetService(DTO dto);

        public abstract Object ActionService(DTO dto);

        public abstract string ALType { get; set; }

        #endregion

    }
}
