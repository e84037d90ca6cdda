/*
 * Abstract base for plugin services: LLCManager keys instances by LLCType, and each one carries a
 * byte payload and a channel request method.
 */
using System.Collections.Generic;

namespace UIShell.LLCService
{
    public abstract class LLCBaseService
    {
        public abstract bool RequestData(UIShell.CommService.IChannel channel, ref List<byte> pRetByteList);

        public byte[] Infromation { get; set; }

        public abstract string LLCType { get; set; }
    }
}
