/*
 * Tests ChannelManager's registry, which is built from the UIShell.Channel extensions that
 * TestHost hands in, and the request cycle of BaseChannel through TestChannel: writing in blocks,
 * reading chunks until the end, timing out, status events and the open and close gates. The class
 * is in the Host collection, so it runs one test at a time with LayerTests, which shares the same
 * singleton managers and the one BundleContext.
 */
using System;
using System.Collections.Generic;
using UIShell.CommService;
using Xunit;

namespace UIShell.Tests
{
    [Collection("Host")]
    public class ChannelTests
    {
        public ChannelTests()
        {
            // Calling Start runs TestHost's static constructor once per process, so the bundles
            // are started and the extensions registered before any assertion.
            TestHost.Start();
        }

        [Fact]
        public void RegistryHoldsHandedInChannelsAndSetChannelsSelectsThem()
        {
            ChannelManager manager = ChannelManager.Instance;
            // Dictionary keys are the setting's ChannelType, not the class name: TestChannel is
            // registered as "Test" and PlainChannel as "Plain".
            Assert.IsType<TestChannel>(manager.ChannelDictionary["Test"]);
            Assert.IsType<PlainChannel>(manager.ChannelDictionary["Plain"]);

            // SetChannels picks a channel for each meta by CommType and copies CommParam and
            // CommAddress into its Setting; an unknown type leaves null in that slot.
            manager.SetChannels(new[]
            {
                new ChannelMeta { CommType = "Test", CommParam = "COM4,115200", CommAddress = "00:11" },
                new ChannelMeta { CommType = "Unknown" }
            });

            // A single meta of a type gets the registered instance itself.
            Assert.Same(manager.ChannelDictionary["Test"], manager.CurrentChannels[0]);
            Assert.Equal("COM4,115200", manager.CurrentChannels[0].Setting.CommParam);
            Assert.Equal("00:11", manager.CurrentChannels[0].Setting.Address);
            Assert.Null(manager.CurrentChannels[1]);

            // Two metas of one type, e.g. two serial ports, get a channel each.
            manager.SetChannels(new[]
            {
                new ChannelMeta { CommType = "Test", CommParam = "COM4,115200", CommAddress = "00:11" },
                new ChannelMeta { CommType = "Test", CommParam = "COM5,9600", CommAddress = "00:22" }
            });
            // The second meta of the same type gets its own channel, whose Setting still carries
            // BlockSize 4 from the extension attributes.
            Assert.Equal("00:11", manager.CurrentChannels[0].Setting.Address);
            Assert.Equal("COM5,9600", manager.CurrentChannels[1].Setting.CommParam);
            Assert.Equal("00:22", manager.CurrentChannels[1].Setting.Address);
            Assert.Equal(4, manager.CurrentChannels[1].Setting.BlockSize);
        }

        [Fact]
        public void RequestThroughCurrentChannelReturnsTheReply()
        {
            ChannelManager.Instance.SetChannels(new[] { new ChannelMeta { CommType = "Test", CommParam = "p", CommAddress = "a" } });
            TestChannel channel = (TestChannel)ChannelManager.Instance.CurrentChannels[0];
            // TestChannel feeds these chunks after the write, as a device would answer.
            channel.Reply = new[] { new byte[] { 0xA0, 0x01 } };

            // With true the call waits for the reply and returns its bytes, and the written frame
            // is recorded in Writes.
            byte[] reply = channel.Request(new byte[] { 1, 2, 3 }, true);

            Assert.Equal(new byte[] { 0xA0, 0x01 }, reply);
            Assert.Equal(new byte[] { 1, 2, 3 }, channel.Writes[0]);
        }

        [Fact]
        public void ExtensionAttributesSetTheChannelSettings()
        {
            BaseSetting test = ChannelManager.Instance.ChannelDictionary["Test"].Setting;
            // The attributes land in the setting: Param as DefaultChannelParam, BlockSize as
            // BlockSize and OverTime as OvertTime.
            Assert.Equal("COM3,9600", test.DefaultChannelParam);
            Assert.Equal(4, test.BlockSize);
            Assert.Equal(300, test.OvertTime);

            // Empty attributes keep the setting's defaults; an empty Param takes the setting's ToString().
            BaseSetting plain = ChannelManager.Instance.ChannelDictionary["Plain"].Setting;
            // With empty attributes the default parameter comes from TestSetting.ToString(), and
            // 100 and 2500 are what BaseSetting keeps for block size and time limit.
            Assert.Equal("default-param", plain.DefaultChannelParam);
            Assert.Equal(100, plain.BlockSize);
            Assert.Equal(2500, plain.OvertTime);

            // SecondTestChannel has the ChannelType "Test" too: the first extension wins, and the
            // comment node is skipped, so exactly the two types are registered.
            Assert.Equal(2, ChannelManager.Instance.ChannelDictionary.Count);
        }

        [Fact]
        public void OnlyTheChannelPointRebuildsTheRegistry()
        {
            // Counts how often the manager raises OnExtensionChanged.
            int raised = 0;
            EventHandler<EventArgs> handler = (s, e) => raised++;
            ChannelManager.Instance.OnExtensionChanged += handler;
            try
            {
                IChannel before = ChannelManager.Instance.ChannelDictionary["Test"];
                // An extension added to a different point leaves the registry and its instances
                // untouched.
                TestHost.Context.AddExtension("UIShell.Other", TestHost.Owner, "<Channel Type='UIShell.Tests.PlainChannel'/>");
                Assert.Equal(0, raised);
                Assert.Same(before, ChannelManager.Instance.ChannelDictionary["Test"]);

                // Any addition to UIShell.Channel, even one holding only a comment, rebuilds the
                // dictionary with new instances, while the count stays 2.
                TestHost.Context.AddExtension("UIShell.Channel", TestHost.Owner, "<!-- nothing new -->");
                Assert.Equal(1, raised);
                Assert.NotSame(before, ChannelManager.Instance.ChannelDictionary["Test"]);
                Assert.Equal(2, ChannelManager.Instance.ChannelDictionary.Count);
            }
            finally
            {
                ChannelManager.Instance.OnExtensionChanged -= handler;
            }
        }

        [Fact]
        public void RequestWritesInBlocksOfBlockSize()
        {
            // A fresh TestChannel rather than the registered one, so its settings are set here by
            // hand.
            TestChannel channel = new TestChannel();
            channel.Setting.BlockSize = 4;
            channel.Setting.OvertTime = 50;
            // Ten bytes with BlockSize 4 go out as writes of 4, 4 and 2 bytes.
            channel.Request(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, false);
            Assert.Equal(new[] { new byte[] { 1, 2, 3, 4 }, new byte[] { 5, 6, 7, 8 }, new byte[] { 9, 10 } }, channel.Writes);

            channel = new TestChannel();
            // A BlockSize of -1 sends the whole buffer in one write.
            channel.Setting.BlockSize = -1;
            channel.Request(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, false);
            Assert.Single(channel.Writes);
            Assert.Equal(10, channel.Writes[0].Length);
        }

        [Fact]
        public void RequestReadsUntilTheEndAndReportsOpenedThenClosed()
        {
            TestChannel channel = new TestChannel();
            channel.Setting.OvertTime = 1000;
            channel.Reply = new[] { new byte[] { 1, 2 }, new byte[] { 3 } };
            List<bool> opened = new List<bool>();
            // Records each status event, expecting opened when the request starts and closed when
            // it ends.
            channel.ChannelStatusChanged += (s, e) => opened.Add(e.IsOpened);

            byte[] reply = channel.Request(new byte[] { 9 }, true);

            Assert.Equal(new byte[] { 1, 2, 3 }, reply);
            Assert.Equal(ErrorMessage.NONE, channel.ErrorMsg);
            Assert.Equal(new[] { true, false }, opened);
            // Status is Running while Write is called and back to Idel once the request returns.
            Assert.Equal(ChannelStatus.Running, channel.StatusWhileWriting[0]);
            Assert.Equal(ChannelStatus.Idel, channel.Status);
        }

        [Fact]
        public void CloseWithASettingFollowsTheCloseGate()
        {
            // GatedChannel's gates decide whether Open(setting) and Close(setting) go through:
            // opening only while closed, closing only while open.
            GatedChannel channel = new GatedChannel();
            channel.Open(channel.Setting);
            Assert.True(channel.IsOpen());
            channel.Close(channel.Setting);
            Assert.False(channel.IsOpen());
        }

        [Fact]
        public void RequestWithNoReplyTimesOut()
        {
            TestChannel channel = new TestChannel();
            // With Reply left null BeforeRequestAware starts no feeder thread, so nothing arrives
            // within the 100 ms limit.
            channel.Setting.OvertTime = 100;
            List<string> errors = new List<string>();
            channel.MessageReceived += (type, message) => { if (type == CustomMessage.ERROR) errors.Add(message); };

            byte[] reply = channel.Request(new byte[] { 9 }, true);

            Assert.Empty(reply);
            Assert.Equal(ErrorMessage.OVER_TIME, channel.ErrorMsg);
            // A timeout gives an empty result, ErrorMsg OVER_TIME, an ERROR message "Over time",
            // and the channel back at Idel.
            Assert.Equal(new[] { "Over time" }, errors);
            Assert.Equal(ChannelStatus.Idel, channel.Status);
        }
    }
}
