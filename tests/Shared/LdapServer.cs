/*
 * Starts a throwaway slapd for directory tests. The constructor writes a config and an LDIF file
 * under a fresh temp folder, loads the LDIF with slapadd, then launches slapd on a loopback port.
 * Dispose kills slapd through its pid file and removes the folder. Both tools must exit with 0, or
 * the constructor fails an assertion that carries their error output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ZalneLix.Tests
{
    /// <summary>Debian's OpenLDAP server (slapd) with one Active Directory style user, on a free port of 127.0.0.1.</summary>
    public class LdapServer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalnelix-ldap-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        public LdapServer()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "db"));
            // Port 0 lets the system pick an unused port. The listener is stopped straight away so
            // slapd can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Each format call turns one schema name into an include line for
            // /etc/ldap/schema/<name>.schema.
            string schema = "include /etc/ldap/schema/{0}.schema\n";
            File.WriteAllText(Path.Combine(_folder, "slapd.conf"), string.Format(schema, "core") + string.Format(schema, "cosine") + string.Format(schema, "inetorgperson") +
                string.Format(schema, "nis") + string.Format(schema, "msuser") + "modulepath /usr/lib/ldap\nmoduleload back_mdb\npidfile " + _folder + "/slapd.pid\n" +
                "database mdb\nmaxsize 10485760\nsuffix \"dc=zalnelix,dc=test\"\nrootdn \"cn=admin,dc=zalnelix,dc=test\"\nrootpw secret\ndirectory " + _folder + "/db\n");
            File.WriteAllText(Path.Combine(_folder, "data.ldif"), "dn: dc=zalnelix,dc=test\nobjectClass: dcObject\nobjectClass: organization\no: zalnelix\ndc: zalnelix\n\n" +
                "dn: cn=Lara Croft,dc=zalnelix,dc=test\nobjectClass: user\nobjectClass: extensibleObject\ninstanceType: 4\nnTSecurityDescriptor: AQ==\n" +
                "objectCategory: cn=Person,dc=zalnelix,dc=test\ncn: Lara Croft\nsAMAccountName: lcroft\ngivenName: Lara\nsn: Croft\nl: London\nmail: lara@example.test\n");
            // slapadd fills the mdb directory offline, so it has to finish before slapd opens the
            // same database.
            Run("/usr/sbin/slapadd", "-f " + _folder + "/slapd.conf -l " + _folder + "/data.ldif");
            Run("/usr/sbin/slapd", "-f " + _folder + "/slapd.conf -h ldap://127.0.0.1:" + Port + "/");
        }

        private static void Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Reading stderr to the end before WaitForExit keeps a full pipe from stalling the
                // child process. The text then becomes the assertion message.
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + ": " + errors);
            }
        }

        public void Dispose()
        {
            string pidFile = Path.Combine(_folder, "slapd.pid");
            // With no pid file, slapd never came up, so only the folder is deleted.
            if (File.Exists(pidFile))
            {
                Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
            }
            Directory.Delete(_folder, true);
        }
    }
}
