/*
 * Describes one wanted channel by type, parameter string and address. It raises PropertyChanged
 * when the type or parameter changes; the address raises none. As its own equality comparer it
 * treats two metas with the same type and parameter as equal, whatever their addresses.
 */
using System.Collections.Generic;
using System.ComponentModel;
namespace UIShell.CommService
{
    /// <summary>
    /// 通信维度
    /// </summary>
    public class ChannelMeta : INotifyPropertyChanged, IEqualityComparer<ChannelMeta>
    {
        string commType;
        string commParam;

        /// <summary>
        /// 通信类型
        /// </summary>
        public string CommType
        {
            get
            {
                return commType;
            }
            set
            {
                commType = value;
                this.OnPropertyChanged("CommType");

            }
        }
        /// <summary>
        /// 通信参数
        /// </summary>
        public string CommParam
        {
            get
            {
                return commParam;
            }
            set
            {
                commParam = value;
                this.OnPropertyChanged("CommParam");

            }
        }

        public string CommAddress { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public bool Equals(ChannelMeta x, ChannelMeta y)
        {
            return x.CommType == y.CommType && x.CommParam == y.CommParam;
        }

        public int GetHashCode(ChannelMeta obj)
        {
            if (obj == null)
                return 0;
            int typeHash = obj.CommType == null ? 0 : obj.CommType.GetHashCode();
            int paramHash = obj.CommParam == null ? 0 : obj.CommParam.GetHashCode();
            // The hash is the XOR of the two string hashes, with null counting as 0, so metas
            // equal under Equals get equal hashes. Swapping the type and parameter values gives
            // the same hash.
            return typeHash ^ paramHash;
        }
    }
}
