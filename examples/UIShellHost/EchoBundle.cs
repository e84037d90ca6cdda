// The extensions this example host hands in: a channel that stands in for a device by answering with what is
// written to it, a link layer and an application layer that work through that channel.
using System.Collections.Generic;
using System.Threading;
using UIShell.ALService;
using UIShell.CommService;
using UIShell.LLCService;

namespace UIShellHost
{
    public class EchoSetting : BaseSetting
    {
        public EchoSetting()
        {
            ChannelType = "Echo";
        }

        public override string CommParam { get; set; }
    }

    public class EchoChannel : BaseChannel
    {
        private readonly List<byte> mDevice = new List<byte>();
        private bool mOpen;

        public EchoChannel() : base(new EchoSetting())
        {
        }

        public override string ChannelName
        {
            get { return "Echo"; }
        }

        public override bool IsOpen()
        {
            return mOpen;
        }

        public override void Open()
        {
            mOpen = true;
        }

        public override void Close()
        {
            mOpen = false;
        }

        protected override void Write(byte[] pBytes)
        {
            mDevice.AddRange(pBytes);
        }

        /// <summary>
        /// Once every block is written, the device answers with them into the receive buffer and signals the end.
        /// </summary>
        protected override void WritePort(List<byte> pBytes)
        {
            base.WritePort(pBytes);
            byte[] answer = mDevice.ToArray();
            mDevice.Clear();
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(50);
                mReceiveBuffer.AddRange(answer);
                mEndReceived = true;
                mrReceiveEvent.Set();
            });
        }
    }

    public class EchoLLC : LLCBaseService
    {
        private string mType = "EchoLLC";

        public override string LLCType
        {
            get { return mType; }
            set { mType = value; }
        }

        public override bool RequestData(IChannel channel, ref List<byte> pRetByteList)
        {
            pRetByteList.AddRange(channel.Request(Infromation, true));
            return pRetByteList.Count > 0;
        }
    }

    /// <summary>
    /// The request types the application layer knows; Value is the one chosen.
    /// </summary>
    public class EchoRequest : CHOICE
    {
        [CHOICE(1)]
        public class GetRequest
        {
            public OctetString Data;
        }

        public object Value;
    }

    public class EchoAL : ALBaseService
    {
        private string mType = "EchoAL";

        public override string ALType
        {
            get { return mType; }
            set { mType = value; }
        }

        /// <summary>
        /// Sends the chosen field's index followed by its OctetString bytes, and builds the response from the reply.
        /// </summary>
        public override object GetService(DTO dto)
        {
            EchoRequest request = (EchoRequest)dto.RequestObj;
            EchoRequest.GetRequest get = (EchoRequest.GetRequest)request.Value;
            List<byte> apdu = new List<byte>();
            apdu.Add((byte)request.GetFieldIndex(get));
            apdu.AddRange(get.Data.ByteVals);
            return dto.BytesToResponseObj(dto.Channel.Request(apdu.ToArray(), true));
        }

        public override object SetService(DTO dto)
        {
            throw new APDUException("SetService is not offered");
        }

        public override object ActionService(DTO dto)
        {
            throw new APDUException("ActionService is not offered");
        }
    }
}
