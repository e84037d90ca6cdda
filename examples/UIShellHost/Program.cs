// The host's part for the three bundles: starts them, hands in one channel, link layer and application layer,
// and drives the bundles' own code with the bytes given as the argument.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UIShell.ALService;
using UIShell.CommonService;
using UIShell.CommService;
using UIShell.LLCService;
using UIShell.OSGi;

namespace UIShellHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one non-empty argument with an even count of hex digits ensures HexToBytes
            // gets whole byte pairs. "0102A0FF" gives four bytes.
            if (args.Length != 1 || args[0].Length == 0 || args[0].Length % 2 != 0 || !Regex.IsMatch(args[0], "^[0-9A-Fa-f]+$"))
            {
                Console.WriteLine("Usage: UIShellHost HEXBYTES (an even number of hex digits, such as 0102A0FF)");
                return 1;
            }
            byte[] bytes = Helper.HexToBytes(args[0]);

            BundleContext context = new BundleContext();
            new UIShell.CommService.Activator().Start(context);
            new UIShell.LLCService.Activator().Start(context);
            new UIShell.ALService.Activator().Start(context);
            Bundle owner = new Bundle(typeof(Program).Assembly);
            // Each extension names its class by full type name, and owner is the bundle of this
            // assembly, where EchoChannel, EchoLLC and EchoAL are defined.
            context.AddExtension("UIShell.Channel", owner, "<Channel Type='UIShellHost.EchoChannel' Param='' BlockSize='4' OverTime='1000'/>");
            context.AddExtension("UIShell.LLC", owner, "<LLC Type='UIShellHost.EchoLLC'/>");
            context.AddExtension("UIShell.AL", owner, "<AL Type='UIShellHost.EchoAL'/>");

            Console.WriteLine("Channels:");
            foreach (KeyValuePair<string, IChannel> pair in ChannelManager.Instance.ChannelDictionary)
            {
                BaseSetting setting = pair.Value.Setting;
                Console.WriteLine("  {0}: {1}, Param {2}, BlockSize {3}, OverTime {4}", pair.Key, pair.Value.GetType().Name,
                    setting.DefaultChannelParam, setting.BlockSize, setting.OvertTime);
            }

            // "Echo" is the ChannelType that EchoSetting sets, so this entry refers to the echo
            // channel.
            ChannelManager.Instance.SetChannels(new[] { new ChannelMeta { CommType = "Echo", CommParam = "9600,n,8,1", CommAddress = "local" } });
            IChannel channel = ChannelManager.Instance.CurrentChannels[0];
            ((BaseChannel)channel).MessageReceived += (type, message) => Console.WriteLine("  [{0}] {1}", type, message);
            Console.WriteLine("Request through {0}:", channel.GetType().Name);
            // EchoChannel answers with the bytes written to it, so the printed reply is built from
            // the argument's bytes.
            Console.WriteLine("  reply: {0}", Helper.BytesToHex(channel.Request(bytes, true)));

            LLCManager.Instance.SetCurrentLLC("EchoLLC");
            // EchoLLC.RequestData sends Infromation, so it must be set before the call. ok is true
            // when any bytes come back.
            LLCManager.Instance.CurrentLLC.Infromation = bytes;
            List<byte> read = new List<byte>();
            bool ok = LLCManager.Instance.CurrentLLC.RequestData(channel, ref read);
            Console.WriteLine("Link layer {0}: {1} {2}", LLCManager.Instance.CurrentLLC.LLCType, ok, Helper.BytesToHex(read.ToArray()));

            ALManager.Instance.SetCurrentAL("EchoAL");
            // GetService sends the index of the chosen GetRequest followed by these bytes, so the
            // echo is one byte longer than the input.
            EchoRequest request = new EchoRequest { Value = new EchoRequest.GetRequest { Data = new OctetString(bytes) } };
            // The last argument turns the raw reply into an OctetString, which is then printed.
            object response = ALManager.Instance.CurrentAL.GetService(DTO.NewDTONoTime(channel, request, reply => new OctetString(reply)));
            Console.WriteLine("Application layer {0}: {1}", ALManager.Instance.CurrentAL.ALType, response);
            // The exit code is 0 even when the link-layer request returned false.
            return 0;
        }
    }
}
