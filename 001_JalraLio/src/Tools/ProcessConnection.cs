/*
 * Sets up WMI connections to a named machine: one method builds options that impersonate the
 * caller with privileges enabled, the other opens a management scope with them.
 */
using System.Management;
using System.IO.Ports;
using JalraLio;

namespace JalraLio.Tools
{
    class ProcessConnection
    {
        public static ConnectionOptions ProcessConnectionOptions()
        {
            ConnectionOptions Options = new ConnectionOptions();
            Options.Impersonation = ImpersonationLevel.Impersonate;
            Options.Authentication = AuthenticationLevel.Default;
            Options.EnablePrivileges = true;
            return Options;
        }

        /*get the scope */
        public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope Scope = new ManagementScope();
            // The path must start with a backslash: machine "srv" and path @"\root\cimv2" give
            // \\srv\root\cimv2.
            Scope.Path = new ManagementPath(@"\\" + machineName + path);
            Scope.Options = options;
            Scope.Connect();
            return Scope;
        }
    }
}
