/*
 * Tests the link-layer and application-layer registries filled from the EchoLLC and EchoAL
 * extensions, and one round trip of each through a TestChannel with a scripted reply.
 */
using System.Collections.Generic;
using UIShell.ALService;
using UIShell.CommService;
using UIShell.LLCService;
using Xunit;

namespace UIShell.Tests
{
    [Collection("Host")]
    public class LayerTests
    {
        public LayerTests()
        {
            TestHost.Start();
        }

        [Fact]
        public void LinkLayerRegistryAndCurrentLinkLayer()
        {
            LLCManager manager = LLCManager.Instance;
            Assert.IsType<UIShellHost.EchoLLC>(manager.LLCDictionary["EchoLLC"]);

            // The current layer is picked by its registered name; an unknown name sets CurrentLLC
            // to null.
            manager.SetCurrentLLC("EchoLLC");
            TestChannel channel = new TestChannel { Reply = new[] { new byte[] { 7, 8 } } };
            manager.CurrentLLC.Infromation = new byte[] { 1 };
            List<byte> read = new List<byte>();
            // RequestData sends Infromation through the channel and fills read with the reply
            // bytes.
            Assert.True(manager.CurrentLLC.RequestData(channel, ref read));
            Assert.Equal(new byte[] { 7, 8 }, read);

            manager.SetCurrentLLC("none");
            Assert.Null(manager.CurrentLLC);
        }

        [Fact]
        public void ApplicationLayerRegistryAndCurrentApplicationLayer()
        {
            ALManager manager = ALManager.Instance;
            Assert.IsType<UIShellHost.EchoAL>(manager.ALDictionary["EchoAL"]);

            manager.SetCurrentAL("EchoAL");
            TestChannel channel = new TestChannel { Reply = new[] { new byte[] { 0xAB, 0xCD } } };
            UIShellHost.EchoRequest request = new UIShellHost.EchoRequest { Value = new UIShellHost.EchoRequest.GetRequest { Data = new OctetString("0A0B") } };
            object reply = manager.CurrentAL.GetService(DTO.NewDTONoTime(channel, request, bytes => new OctetString(bytes)));

            Assert.Equal("ABCD", reply.ToString());
            // The written frame is 1 followed by the octet string's bytes 0A 0B; the reply AB CD
            // comes back through the converter given to the DTO, whose text is "ABCD".
            Assert.Equal(new byte[] { 1, 0x0A, 0x0B }, channel.Writes[0]);

            manager.SetCurrentAL("none");
            Assert.Null(manager.CurrentAL);
        }
    }
}
