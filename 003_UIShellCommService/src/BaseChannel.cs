/*
 * Abstract base for byte channels that runs each request as one open, write, read, close exchange.
 * Subclasses supply Open, Close, IsOpen and Write. ReadPort waits on mrReceiveEvent being
 * signalled as data arrives and on mEndReceived turning true once the reply is complete; in this
 * class only Abort sets that flag. Request and Response set Status to Running, then back to Idel,
 * and raise ChannelStatusChanged after opening and after closing. Progress and errors go out as
 * hex or text through MessageReceived, and ErrorMsg keeps the last failure code.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace UIShell.CommService
{
    /// <summary>
    /// 通信通道抽象类
    /// </summary>
    public abstract class BaseChannel : IChannel
    {
        /// <summary>
        /// Backing field for Setting. WritePort reads BlockSize from it, and ReadPort reads
        /// OvertTime from it without a null check, so it must be set before any exchange.
        /// </summary>
        private BaseSetting mBaseSetting;

        protected ErrorMessage mErrorMessage;

        /// <summary>
        /// True once the current reply is complete. WritePort clears it before each write, Abort
        /// sets it, and ReadPort returns it.
        /// </summary>
        protected bool mEndReceived;
        #region 字段
        #region 事件
        public delegate void MessageEventHandler(CustomMessage pType, string pMessage);
        /// <summary>
        /// Backing delegate for MessageReceived, changed only through the lock-free add and remove
        /// accessors below.
        /// </summary>
        private MessageEventHandler MessageReceivedEvent;
        #endregion

        #region
        /// <summary>
        /// 接收事件
        /// </summary>
        protected readonly System.Threading.ManualResetEvent mrReceiveEvent = new System.Threading.ManualResetEvent(true);

        /// <summary>
        /// 接收缓冲
        /// </summary>
        protected List<byte> mReceiveBuffer = new List<byte>();
        #endregion
        #endregion

        public BaseChannel(BaseSetting pBaseSetting)
        {
            mBaseSetting = pBaseSetting;
        }

        public BaseChannel()
        {
        }
        #region IChannel属性
        public virtual BaseSetting Setting
        {
            get
            {
                return mBaseSetting;
            }
            set
            {
                mBaseSetting = value;
            }
        }

        public ErrorMessage ErrorMsg
        {
            get
            {
                return mErrorMessage;
            }
            set
            {
                mErrorMessage = value;
            }
        }
        #endregion
        #region
        /// <summary>
        /// The open runs only when BeforeOpenAware returns true. With the base hook returning
        /// false, this call changes nothing, not even Setting. Exceptions from Open or
        /// AfterOpenAware become OPEN_PORT_ERROR plus an ERROR message instead of being thrown.
        /// </summary>
        public virtual void Open(BaseSetting pSetting)
        {
            if (BeforeOpenAware())
            {
                try
                {
                    Setting = pSetting;
                    Open();
                    AfterOpenAware();
                }
                catch (Exception)
                {
                    ErrorMsg = ErrorMessage.OPEN_PORT_ERROR;
                    SendCustomMessage(CustomMessage.ERROR, "Open device error");
                }
            }
        }

        /// <summary>
        /// Works like Open(BaseSetting): it is gated by BeforeCloseAware, and any exception becomes
        /// CLOSE_PORT_ERROR plus an ERROR message.
        /// </summary>
        public virtual void Close(BaseSetting pSetting)
        {
            if (BeforeCloseAware())
            {
                try
                {
                    Close();
                    AfterCloseAware();
                }
                catch (Exception)
                {
                    ErrorMsg = ErrorMessage.CLOSE_PORT_ERROR;
                    SendCustomMessage(CustomMessage.ERROR, "Close device error");
                }
            }
        }
        #endregion
        #region 抽象方法，单元方法
        public abstract string ChannelName { get; }

        /// <summary>
        /// 端口是否打开(IChannel)
        /// </summary>
        /// <returns>返回是否打开的布尔值</returns>
        public abstract bool IsOpen();
        /// <summary>
        /// 打开通信端口(IChannel)
        /// </summary>
        public abstract void Open();
        /// <summary>
        /// 关闭通信端口(IChannel)
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 写通信端口
        /// </summary>
        /// <param name="pBytes"></param>
        protected abstract void Write(byte[] pBytes);
        #endregion

        #region 写和读
        /// <summary>
        /// 写入端口
        /// </summary>
        /// <param name="pBytes">要写入的字节数组</param>
        protected virtual void WritePort(System.Collections.Generic.List<byte> pBytes)
        {
            // When the port is closed or no setting is set, nothing is written and ErrorMsg keeps
            // its old value. Clearing the buffer and mEndReceived first keeps bytes or an end flag
            // from an earlier exchange from counting as this reply.
            if (IsOpen() && mBaseSetting != null)
            {
                mErrorMessage = ErrorMessage.NONE;
                mReceiveBuffer.Clear();
                mEndReceived = false;
                int size = mBaseSetting.BlockSize;//每次写入数据大小
                // -1 sends the whole payload in one Write. An exception here is not caught, so it
                // reaches the caller; in Request that is its outer catch.
                if (size == -1)//全部发送
                {
                    Write(pBytes.ToArray());
                    // Bytes are logged as space-separated hex: {0x01, 0xAB} becomes "01-AB" and
                    // then "01 AB".
                    SendCustomMessage(CustomMessage.WRITE, BitConverter.ToString(pBytes.ToArray()).Replace("-", " "));
                }
                else
                {
                    // The block count rounds up: 250 bytes with BlockSize 100 gives 250 / 100 + 1
                    // = 3 blocks.
                    int times = (pBytes.Count % size == 0) ? (pBytes.Count / size) : (pBytes.Count / size + 1); //满足循环条件的次数
                    for (int i = 0; i < times; i++)//要发送数据包数量
                    {
                        int thisBlkSize = size;//当前包长度
                        // Only the last block can be shorter. For i = 2, 3 * 100 > 250, so it
                        // takes 250 - 200 = 50 bytes starting at offset 200.
                        if ((i + 1) * size > pBytes.Count) thisBlkSize = pBytes.Count - size * i;
                        List<byte> sendBuffer = pBytes.GetRange(size * i, thisBlkSize);//从发送缓冲中获取要发送的数据
                        // A failed block only sets WRITE_FAILED; the loop goes on with the next
                        // block, and Request then skips the read.
                        try
                        {
                            Write(sendBuffer.ToArray());
                            SendCustomMessage(CustomMessage.WRITE_STRING, BitConverter.ToString(sendBuffer.ToArray()).Replace("-", " "));
                        }
                        catch (Exception)
                        {
                            this.mErrorMessage = ErrorMessage.WRITE_FAILED;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 从端口读取数据
        /// </summary>
        /// <returns>布尔值：是否正确读取？</returns>
        protected virtual bool ReadPort()
        {
            bool isEnd;
            do
            {
                // Each pass re-arms the event and then waits up to OvertTime milliseconds. The
                // loop repeats while signals keep coming and the reply is not complete, so the
                // timeout counts from the latest signal. A reply arriving in pieces with gaps
                // shorter than OvertTime can therefore take longer in total. The loop ends on a
                // silent gap or once mEndReceived is true.
                this.mrReceiveEvent.Reset();
                bool isReceived = this.mrReceiveEvent.WaitOne(this.mBaseSetting.OvertTime, false);

                isEnd = !mEndReceived && isReceived;
            } while (isEnd);

            // On timeout the result is false and ErrorMsg becomes OVER_TIME. After Abort the
            // result is true, and whatever is in the buffer is taken as the reply.
            if (!mEndReceived)
            {
                this.mErrorMessage = ErrorMessage.OVER_TIME;
            }
            return mEndReceived;
        }
        #endregion
        /// <summary>
        /// Called in Request after the 300 ms pause and right before the write.
        /// </summary>
        protected virtual void BeforeRequestAware()
        {
        }

        /// <summary>
        /// Called only when a response was expected and the write did not fail, with the result of
        /// ReadPort.
        /// </summary>
        protected virtual void AfterRequestAware(bool pResult)
        {
        }
        /// <summary>
        /// 请求命令
        /// </summary>
        /// <param name="pBytes">要写入的字节数组</param>
        /// <param name="pResponse">请求命令之后是否有回复？True:是，False：否</param>
        /// <returns>返回的字节数组</returns>
        public virtual byte[] Request(byte[] pBytes, bool pResponse)
        {
            // Returns an empty array, never null, when the port does not open, the write fails,
            // the read times out or an exception occurs. Exceptions are reported as ERROR
            // messages, not thrown.
            byte[] result = new byte[0];
            try
            {
                Status = ChannelStatus.Running;
                // Calls Open directly, not Open(BaseSetting), so the open hooks take no part here.
                Open();
                if (IsOpen())
                {
                    OnChannelStatusChanged(new ChannelEventArgs(Setting.Address, Setting.ChannelType, Setting.CommParam, true));
                    List<byte> sendBuffer = new List<byte>();
                    this.mReceiveBuffer.Clear();
                    sendBuffer.AddRange(pBytes);
                    System.Threading.Thread.Sleep(300);
                    BeforeRequestAware();
                    WritePort(sendBuffer);
                    // In this class only the block-by-block path sets WRITE_FAILED. A failure in
                    // the whole-payload path throws into the catch below instead.
                    if (mErrorMessage == ErrorMessage.WRITE_FAILED)
                    {
                        this.SendCustomMessage(CustomMessage.ERROR, "Write failed");
                    }
                    else if (pResponse)
                    {
                        bool isResult = ReadPort();
                        if (isResult)
                        {
                            result = this.mReceiveBuffer.ToArray();
                            SendCustomMessage(CustomMessage.READ_STRING, BitConverter.ToString(this.mReceiveBuffer.ToArray()).Replace("-", " "));
                        }
                        else
                        {
                            this.SendCustomMessage(CustomMessage.ERROR, "Over time");
                        }
                        AfterRequestAware(isResult);
                    }
                }
            }
            catch (Exception ex)
            {
                SendCustomMessage(CustomMessage.ERROR, ex.Message);
            }
            finally
            {
                // The finally block always closes and resets Status to Idel, even after an
                // exception. The closed notification is raised only if IsOpen then reports the
                // port as closed.
                Close();
                if (!IsOpen())
                {
                    OnChannelStatusChanged(new ChannelEventArgs(Setting.Address, Setting.ChannelType, Setting.CommParam, false));
                }
                Status = ChannelStatus.Idel;
            }
            return result;
        }
        /// <summary>
        ///等休眠完毕直接读取
        /// </summary>
        /// <returns>返回的字节数组</returns>
        public virtual byte[] Response()
        {
            // Same as Request, but with no write and no request hooks: it opens, waits for bytes
            // the device sends by itself, and closes again.
            byte[] result = new byte[0];
            try
            {
                Status = ChannelStatus.Running;
                Open();
                if (IsOpen())
                {
                    OnChannelStatusChanged(new ChannelEventArgs(Setting.Address, Setting.ChannelType, Setting.CommParam, true));
                    this.mReceiveBuffer.Clear();
                    bool isResult = ReadPort();
                    if (isResult)
                    {
                        result = this.mReceiveBuffer.ToArray();
                        SendCustomMessage(CustomMessage.READ_STRING, BitConverter.ToString(this.mReceiveBuffer.ToArray()).Replace("-", " "));
                    }
                    else
                    {
                        this.SendCustomMessage(CustomMessage.ERROR, "Over time");
                    }
                }
            }
            catch (Exception ex)
            {
                SendCustomMessage(CustomMessage.ERROR, ex.Message);
            }
            finally
            {
                Close();
                if (!IsOpen())
                {
                    OnChannelStatusChanged(new ChannelEventArgs(Setting.Address, Setting.ChannelType, Setting.CommParam, false));
                }
                Status = ChannelStatus.Idel;
            }
            return result;
        }
        /// <summary>
        /// 之前打开通知(一般用于防止多次打开)
        /// </summary>
        /// <returns>返回true强制继续打开</returns>
        protected virtual bool BeforeOpenAware()
        {
            // The base hook blocks Open(BaseSetting); a subclass returns true to let it proceed.
            return false;
        }
        /// <summary>
        /// 打开之后通知
        /// </summary>
        protected virtual void AfterOpenAware()
        {
        }
        /// <summary>
        /// 关闭之前通知
        /// </summary>
        /// <returns>返回真，强制继续关闭</returns>
        protected virtual bool BeforeCloseAware()
        {
            // The base hook blocks Close(BaseSetting) in the same way.
            return false;
        }
        /// <summary>
        /// 关闭之后通知
        /// </summary>
        protected virtual void AfterCloseAware()
        {
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, so a slow handler delays the exchange
        /// in progress.
        /// </summary>
        protected void SendCustomMessage(CustomMessage pType, string pMessage)
        {
            if (MessageReceivedEvent != null)
            {
                MessageReceivedEvent(pType, pMessage);
            }
        }

        public Func<List<byte>, byte[]> ReceivedEnd { get; set; }

        protected void SendCustomMessage(CustomMessage pType, string pMessage, byte[] pBytes)
        {
            if (MessageReceivedEvent != null)
            {
                MessageReceivedEvent(pType, pMessage);
            }
        }

        public event MessageEventHandler MessageReceived
        {
            add
            {
                // Reads the current delegate, builds the combined one, and swaps it in only if no
                // other thread changed the field meanwhile. On a clash, CompareExchange returns
                // the newer value and the loop retries with it.
                MessageEventHandler newMessageReceivedEvent = MessageReceivedEvent;
                MessageEventHandler currMessageReceivedEvent;
                do
                {
                    currMessageReceivedEvent = newMessageReceivedEvent;
                    newMessageReceivedEvent = System.Threading.Interlocked.CompareExchange<MessageEventHandler>(
                         ref MessageReceivedEvent,
                         (MessageEventHandler)System.Delegate.Combine(currMessageReceivedEvent, value), currMessageReceivedEvent);
                } while (newMessageReceivedEvent != currMessageReceivedEvent);
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove.
                MessageEventHandler newMessageReceivedEvent = MessageReceivedEvent;
                MessageEventHandler currMessageReceivedEvent;
                do
                {
                    currMessageReceivedEvent = newMessageReceivedEvent;
                    newMessageReceivedEvent = System.Threading.Interlocked.CompareExchange<MessageEventHandler>(
                         ref MessageReceivedEvent,
                         (MessageEventHandler)System.Delegate.Remove(currMessageReceivedEvent, value), currMessageReceivedEvent);
                } while (newMessageReceivedEvent != currMessageReceivedEvent);
            }
        }


        /// <summary>
        /// 终止通信
        /// </summary>
        public void Abort()
        {
            // Only sets the flag. A ReadPort in progress sees it when its current wait returns, by
            // signal or by timeout, and then returns true.
            mEndReceived = true;
        }


        /// <summary>
        /// Set to Running at the start of Request and Response, and back to Idel in their finally
        /// blocks.
        /// </summary>
        public ChannelStatus Status
        {
            get;
            set;
        }

        private EventHandler<ChannelEventArgs> channelStatusChangedEvent;
        public event EventHandler<ChannelEventArgs> ChannelStatusChanged
        {
            add
            {
                EventHandler<ChannelEventArgs> newChannelStatusChangedEvent = channelStatusChangedEvent;
                EventHandler<ChannelEventArgs> currChannelStatusChangedEvent;
                do
                {
                    currChannelStatusChangedEvent = newChannelStatusChangedEvent;
                    newChannelStatusChangedEvent = System.Threading.Interlocked.CompareExchange<EventHandler<ChannelEventArgs>>(
                         ref channelStatusChangedEvent,
                         (EventHandler<ChannelEventArgs>)System.Delegate.Combine(currChannelStatusChangedEvent, value), currChannelStatusChangedEvent);
                } while (newChannelStatusChangedEvent != currChannelStatusChangedEvent);
            }
            remove
            {
                EventHandler<ChannelEventArgs> newChannelStatusChangedEvent = channelStatusChangedEvent;
                EventHandler<ChannelEventArgs> currChannelStatusChangedEvent;
                do
                {
                    currChannelStatusChangedEvent = newChannelStatusChangedEvent;
                    newChannelStatusChangedEvent = System.Threading.Interlocked.CompareExchange<EventHandler<ChannelEventArgs>>(
                         ref channelStatusChangedEvent,
                         (EventHandler<ChannelEventArgs>)System.Delegate.Remove(currChannelStatusChangedEvent, value), currChannelStatusChangedEvent);
                } while (newChannelStatusChangedEvent != currChannelStatusChangedEvent);
            }
        }
        protected virtual void OnChannelStatusChanged(ChannelEventArgs e)
        {
            // The delegate is copied to a local so that a handler removed on another thread
            // between the check and the call cannot leave it null.
            var channelStatusChangedHandler = channelStatusChangedEvent;
            if (channelStatusChangedHandler != null)
                channelStatusChangedHandler(this, e);
        }


    }

    /// <summary>
    /// Tags for MessageReceived text. WRITE carries the hex of a whole payload, WRITE_STRING the
    /// hex of each block, READ_STRING the hex of the reply, and ERROR a short text or an exception
    /// message.
    /// </summary>
    public enum CustomMessage
    {
        PORT,
        WRITE,
        WRITE_STRING,
        READ,
        READ_STRING,
        NOTE,
        ERROR,
        OTHER
    }

    /// <summary>
    /// Codes held in ErrorMsg. This class sets NONE, OPEN_PORT_ERROR, CLOSE_PORT_ERROR,
    /// WRITE_FAILED and OVER_TIME.
    /// </summary>
    public enum ErrorMessage
    {
        NONE,
        PORT_EXCEPTION,
        OPEN_PORT_ERROR,
        CLOSE_PORT_ERROR,
        WRITE_FAILED,
        OVER_TIME,
        IDENTIFICATION_ERROR,
        HANDCLASP_FAILED,
        PASSWORD_ERROR,
        BCC_ERROR,
        DATA_ERROR,
        NOT_SUPPORT
    }
}
