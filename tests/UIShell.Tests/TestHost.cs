/*
 * Sets up the plug-in host the UIShell tests share: its static constructor starts the comm,
 * link-layer and application-layer activators on one BundleContext and only then adds the
 * extensions, so they reach the managers through ExtensionChanged. The channel classes below stand
 * in for devices, with scripted replies and recorded writes, to drive BaseChannel.
 */
using System.Collections.Generic;
using System.Threading;
using UIShell.ALService;
using UIShell.CommService;
using UIShell.OSGi;
using Xunit;

namespace UIShell.Tests
{
    /// <summary>
    /// Starts the three bundles once, as the host does, and hands in the test extensions.
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// Kept public so tests can add more extensions later and watch the registry rebuild.
        /// </summary>
        public static readonly BundleContext Context = new BundleContext();
        /// <summary>
        /// Types named in Owner's extensions load from this test assembly; Example points at the
        /// assembly holding EchoLLC and EchoAL.
        /// </summary>
        public static readonly Bundle Owner = new Bundle(typeof(TestHost).Assembly);
        public static readonly Bundle Example = new Bundle(typeof(UIShellHost.EchoAL).Assembly);

        static TestHost()
        {
            new UIShell.CommService.Activator().Start(Context);
            new UIShell.LLCService.Activator().Start(Context);
            new UIShell.ALService.Activator().Start(Context);
            // The leading comment node is kept in the extension's data and has to be skipped; the
            // empty attributes on PlainChannel exercise the setting defaults.
            Context.AddExtension("UIShell.Channel", Owner,
                "<!-- test channels --><Channel Type='UIShell.Tests.TestChannel' Param='COM3,9600' BlockSize='4' OverTime='300'/>" +
                "<Channel Type='UIShell.Tests.PlainChannel' Param='' BlockSize='' OverTime=''/>");
            // SecondTestChannel also reports ChannelType "Test", so the registry keeps the earlier
            // TestChannel for that key.
            Context.AddExtension("UIShell.Channel", Owner,
                "<Channel Type='UIShell.Tests.SecondTestChannel' Param='other' BlockSize='1' OverTime='1'/>");
            Context.AddExtension("UIShell.LLC", Example, "<!-- link layer --><LLC Type='UIShellHost.EchoLLC'/>");
            Context.AddExtension("UIShell.AL", Example, "<!-- application layer --><AL Type='UIShellHost.EchoAL'/>");
        }

        /// <summary>
        /// Has no body: calling it is enough to run the static constructor, once per process.
        /// </summary>
        public static void Start()
        {
        }
    }

    /// <summary>
    /// Both UIShell test classes join this collection, so xunit runs their tests one after another.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection
    {
    }

    public class TestSetting : BaseSetting
    {
        public TestSetting()
        {
            ChannelType = "Test";
        }

        public override string CommParam { get; set; }

        /// <summary>
        /// An empty Param attribute falls back to this text as DefaultChannelParam.
        /// </summary>
        public override string ToString()
        {
            return "default-param";
        }
    }

    /// <summary>
    /// A channel whose device answers Reply, chunk by chunk, shortly after the request is written.
    /// </summary>
    public class TestChannel : BaseChannel
    {
        /// <summary>
        /// Open state is only this flag; no device is involved.
        /// </summary>
        private bool mOpen;
        /// <summary>
        /// Each buffer passed to Write is kept, so block splitting can be checked.
        /// </summary>
        public List<byte[]> Writes = new List<byte[]>();
        public List<ChannelStatus> StatusWhileWriting = new List<ChannelStatus>();
        public byte[][] Reply;

        public TestChannel() : base(new TestSetting())
        {
        }

        public override string ChannelName
        {
            get { return "Test"; }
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
            Writes.Add(pBytes);
            StatusWhileWriting.Add(Status);
        }

        /// <summary>
        /// Before each request a thread adds the Reply chunks to the base class's receive buffer at
        /// 100 ms intervals, signalling the receive event for each, then sets the end flag and
        /// signals once more so the reader stops. The array is read once up front, so changing
        /// Reply later does not affect a running request.
        /// </summary>
        protected override void BeforeRequestAware()
        {
            byte[][] reply = Reply;
            if (reply == null)
            {
                return;
            }
            new Thread(() =>
            {
                foreach (byte[] chunk in reply)
                {
                    // With the 100 ms step, two chunks arrive well within a 1000 ms limit.
                    Thread.Sleep(100);
                    mReceiveBuffer.AddRange(chunk);
                    mrReceiveEvent.Set();
                }
                mEndReceived = true;
                mrReceiveEvent.Set();
            }).Start();
        }
    }

    /// <summary>
    /// Opens only while closed and closes only while open.
    /// </summary>
    public class GatedChannel : TestChannel
    {
        protected override bool BeforeOpenAware()
        {
            return !IsOpen();
        }

        protected override bool BeforeCloseAware()
        {
            return IsOpen();
        }
    }

    public class SecondTestChannel : TestChannel
    {
    }

    public class PlainChannel : TestChannel
    {
        public PlainChannel()
        {
            // Runs after TestSetting has set "Test", replacing it so this class registers under
            // "Plain".
            Setting.ChannelType = "Plain";
        }
    }

    public class TestChoice : CHOICE
    {
        [CHOICE(1)]
        public class Get
        {
        }

        [CHOICE(2)]
        public class Set
        {
        }

        public class Unmarked
        {
        }
    }
}
