/*
 * Fixtures for the JalraLio tests: Workspace gives each test a fresh temporary folder as the
 * current directory, with Config and Data inside, and TestServer gives a local HTTP endpoint that
 * records the requests it gets. Test parallelization is turned off for the whole assembly, since
 * the current directory and the default thread cultures are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalraLio.Tests
{
    /// <summary>
    /// A temporary folder made the current directory, with the program's Config files, as the program finds them
    /// beside itself.
    /// </summary>
    public class Workspace : IDisposable
    {
        /// <summary>
        /// Captured at construction so Dispose can restore it before the folder is deleted.
        /// </summary>
        private readonly string mPrevious = Directory.GetCurrentDirectory();
        /// <summary>
        /// A GUID without dashes makes each workspace folder name unique.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "jalralio-" + Guid.NewGuid().ToString("N"));

        public Workspace()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Config"));
            Directory.CreateDirectory(Path.Combine(Root, "Data"));
            // The proxy is off by default, so services connect directly unless a test writes its
            // own Proxy.ini.
            WriteConfig("Proxy.ini", "[Proxy]\nProxyUsed=false\n");
            Directory.SetCurrentDirectory(Root);
        }

        public void WriteConfig(string name, string text)
        {
            File.WriteAllText(Path.Combine(Root, "Config", name), text);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(mPrevious);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 that answers each request with one JSON reply and keeps what it received.
    /// </summary>
    public class TestServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        public readonly string BaseUrl;
        public readonly List<string> Received = new List<string>();
        public string Method, Path, Body, Authorization, Application;

        public TestServer(string reply, HttpStatusCode status = HttpStatusCode.OK)
        {
            // Binding to port 0 lets the system pick a free port; it is read, the probe stopped,
            // and the port handed to HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            mListener.Prefixes.Add(BaseUrl + "/");
            mListener.Start();
            // Background thread serves requests one at a time until Dispose closes the listener;
            // GetContext then throws, and the empty catch ends the loop quietly.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = mListener.GetContext();
                        // These fields hold only the latest request, while Received keeps the path
                        // of each request in order.
                        Method = context.Request.HttpMethod;
                        Path = context.Request.Url.AbsolutePath;
                        // WebHeaderCollection looks names up without regard to case, so lowercase
                        // names find the headers the client sent.
                        Authorization = context.Request.Headers["authorization"];
                        Application = context.Request.Headers["bx-application"];
                        using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        {
                            Body = reader.ReadToEnd();
                        }
                        Received.Add(Path);
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        // Every request gets the same reply and status that were given to the
                        // constructor.
                        context.Response.StatusCode = (int)status;
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
