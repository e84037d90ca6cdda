/*
 * Base for per-channel settings: it holds the address, the channel type, a default parameter
 * string and timing values with defaults, while each subclass decides how CommParam is stored.
 * ChannelManager fills DefaultChannelParam, OvertTime and BlockSize from extension data, and
 * Address and CommParam from a ChannelMeta. BaseChannel reads BlockSize when writing and OvertTime
 * when waiting for a reply.
 */
namespace UIShell.CommService
{
    /// <summary>
    /// 通信配置基类
    /// </summary>
    public abstract class BaseSetting
    {
        /// <summary>
        /// 通信类型
        /// </summary>
        public string ChannelType { get; set; }
        /// <summary>
        /// 通信参数
        /// </summary>
        public abstract string CommParam { get; set; }

        /// <summary>
        /// ChannelManager sets this to the extension's Param attribute, or to this setting's
        /// ToString() when that attribute is empty.
        /// </summary>
        string mDefaultChannelParam = string.Empty;

        public string DefaultChannelParam
        {
            get
            {
                return mDefaultChannelParam;
            }
            set
            {
                mDefaultChannelParam = value;
            }
        }
        /// <summary>
        /// 通信返回超时时间
        /// </summary>
        private int mOverTime = 2500;
        /// <summary>
        /// 重试次数
        /// </summary>
        private int mRetries = 3;

        /// <summary>
        /// 写缓冲区的数据块大小
        /// </summary>
        private int mBlockSize = 100;

        private string mStartString = string.Empty;
        private string mEndString = string.Empty;
        string mAddress = string.Empty;

        public int Retries
        {
            get
            {
                return mRetries;
            }
            set
            {
                mRetries = value;
            }
        }

        /// <summary>
        /// Bytes per Write call in BaseChannel.WritePort, 100 by default; -1 sends the whole
        /// request at once.
        /// </summary>
        public int BlockSize
        {
            get
            {
                return mBlockSize;
            }
            set
            {
                mBlockSize = value;
            }
        }

        public string StartString
        {
            get
            {
                return mStartString;
            }
            set
            {
                mStartString = value;
            }
        }

        public string EndString
        {
            get
            {
                return mEndString;
            }
            set
            {
                mEndString = value;
            }
        }

        /// <summary>
        /// Milliseconds ReadPort waits for each new signal before giving up, 2500 by default.
        /// </summary>
        public int OvertTime
        {
            get
            {
                return mOverTime;
            }
            set
            {
                mOverTime = value;
            }
        }

        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }
    }
}
