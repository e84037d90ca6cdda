/*
 * Process-wide singleton that turns "UIShell.Channel" extensions into one channel instance per
 * channel type and hands out the channels picked by ChannelMeta entries. ConvertChannel rebuilds
 * ChannelDictionary in the constructor and whenever that extension point changes, then raises
 * OnExtensionChanged. SetChannels copies address and parameters from the metas onto those channels
 * and creates extra instances when a type repeats. Activator.Start must have stored the bundle
 * context before this class is first used, because the constructor reads it.
 */
using System;
using System.Collections.Generic;
using UIShell.OSGi;
using System.Xml;

namespace UIShell.CommService
{
    /// <summary>
    /// 通信管理类
    /// </summary>
    public class ChannelManager
    {
        private const string CHANNEL_NAME = "UIShell.Channel";
        public static ChannelManager Instance => channelManager;
        /// <summary>
        /// The instance is built during type initialization, so an exception in the constructor
        /// surfaces as a type-initialization error on first use.
        /// </summary>
        private static ChannelManager channelManager = new ChannelManager();

        /// <summary>
        /// 通信字典
        /// </summary>
        public Dictionary<string, IChannel> ChannelDictionary { get; private set; }

        /// <summary>
        /// Null until SetChannels first runs. A later ConvertChannel does not touch it, so its
        /// slots keep the instances they were given.
        /// </summary>
        private IChannel[] _currentChannels;
        public event EventHandler<EventArgs> OnExtensionChanged;
        /// <summary>
        /// 通信管理类单例构造函数
        /// </summary>
        private ChannelManager()
        {
            ChannelDictionary = new Dictionary<string, IChannel>();
            ConvertChannel();
            //监听扩展变更的事件
            Activator.Context.ExtensionChanged += new EventHandler<ExtensionEventArgs>(Context_ExtensionChanged);
        }
        /// <summary> 
        /// 监听扩展点变更的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Context_ExtensionChanged(object sender, ExtensionEventArgs e)
        {
            //通道管理对扩展点的关注
            if (e.ExtensionPoint.Equals(CHANNEL_NAME))
            {
                ConvertChannel();
            }
        }

        public IChannel[] CurrentChannels
        {
            get
            {
                return _currentChannels;
            }
        }


        /// <summary> 
        /// 设置当前可用通道
        /// </summary>
        public void SetChannels(ChannelMeta[] metas)
        {

            // One slot per meta. A slot stays null when its CommType has no registered channel, or
            // when CommType is null, because the exception TryGetValue throws for a null key is
            // swallowed.
            this._currentChannels = new IChannel[metas.Length];
            for (int i = 0; i < metas.Length; i++)
            {
                IChannel channel = null;
                try
                {
                    ChannelDictionary.TryGetValue(metas[i].CommType, out channel);
                }
                catch {; }
                if (channel != null)//覆盖默认参数
                {
                    // Example: two metas of type "Serial" at COM1 and COM2. Slot 0 gets the
                    // dictionary's instance and slot 1 a fresh one, and slot 0's new CommParam and
                    // Address land on the shared instance the dictionary holds.
                    if (Array.IndexOf(this._currentChannels, channel) >= 0)
                    {
                        // The type is already in an earlier slot: this meta gets its own channel
                        // with the extension's defaults, so each keeps its own address and params.
                        IChannel copy = System.Activator.CreateInstance(channel.GetType()) as IChannel;
                        // Only DefaultChannelParam, OvertTime and BlockSize are copied; other
                        // settings keep the new instance's defaults. The channel type needs a
                        // public parameterless constructor that creates its Setting.
                        copy.Setting.DefaultChannelParam = channel.Setting.DefaultChannelParam;
                        copy.Setting.OvertTime = channel.Setting.OvertTime;
                        copy.Setting.BlockSize = channel.Setting.BlockSize;
                        channel = copy;
                    }
                    this._currentChannels[i] = channel;
                    this._currentChannels[i].Setting.CommParam = metas[i].CommParam;
                    this._currentChannels[i].Setting.Address = metas[i].CommAddress;
                }
            }
        }

        /// <summary>
        /// 将通信扩展转换为通道
        /// </summary>
        private void ConvertChannel()
        {
            // Every instance is created anew, so channels handed out before are no longer the ones
            // in the dictionary, and types dropped from the extensions disappear.
            this.ChannelDictionary.Clear();
            List<Extension> list = Activator.Context.GetExtensions(CHANNEL_NAME);
            string typeStr = "";
            string paramStr = "";
            int blockSize = 0;
            int overtTime = 0;
            IChannel channel = null;
            foreach (Extension ext in list)
            {
                foreach (XmlNode node in ext.Data)
                {
                    if (!(node is XmlComment))
                    {
                        // Every non-comment node must carry Type, Param, BlockSize and OverTime
                        // attributes. A missing one yields a null attribute whose Value access
                        // throws and stops the rebuild, and int.Parse below throws on non-numeric
                        // text. Type is loaded through the bundle that owns the extension.
                        typeStr = node.Attributes["Type"].Value;
                        // 通过反射获得通道类型的实例
                        channel = System.Activator.CreateInstance(ext.Owner.LoadClass(typeStr)) as IChannel;

                        paramStr = node.Attributes["Param"].Value;
                        string blockSizeStr = node.Attributes["BlockSize"].Value;
                        string overTimeStr = node.Attributes["OverTime"].Value;
                        if (string.IsNullOrEmpty(paramStr))
                        {
                            channel.Setting.DefaultChannelParam = channel.Setting.ToString();
                        }
                        else
                        {
                            channel.Setting.DefaultChannelParam = paramStr;
                        }
                        // An empty OverTime or BlockSize keeps the setting's own default.
                        if (!string.IsNullOrEmpty(overTimeStr))
                        {
                            overtTime = int.Parse(overTimeStr);
                            channel.Setting.OvertTime = overtTime;
                        }
                        if (!string.IsNullOrEmpty(blockSizeStr))
                        {
                            blockSize = int.Parse(blockSizeStr);
                            channel.Setting.BlockSize = blockSize;
                        }
                        // Keyed by the ChannelType the new instance's setting reports. When two
                        // nodes report the same type, the first one wins and the later ones are
                        // dropped.
                        if (!this.ChannelDictionary.ContainsKey(channel.Setting.ChannelType))
                        {
                            this.ChannelDictionary.Add(channel.Setting.ChannelType, channel);
                        }
                    }
                }
            }
            // Raised after every rebuild, including the one run from the constructor, when no
            // outside code can have subscribed yet.
            if (OnExtensionChanged != null)
            {
                OnExtensionChanged(this, new EventArgs());
            }
        }

    }

}
