/*
 * Exercises the INI reader and writer against files in a temporary workspace. One test builds a
 * file only through Write and checks lookup, overwrite and deletion; the other reads a
 * hand-written file with a comment line, padding and mixed case.
 */
using System.IO;
using Xunit;

namespace JalraLio.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void WritesReadsAndDeletesBySectionAndKey()
        {
            using (Workspace workspace = new Workspace())
            {
                IniFile ini = new IniFile(Path.Combine(workspace.Root, "Config", "User.ini"));
                ini.Write("Email", "ana@mail.example", "User");
                ini.Write("Name", "Ana", "User");
                ini.Write("Token", "abc", "UserToken");
                // Writing an existing key replaces its value rather than adding a second entry, so
                // the later Read returns only the newer value.
                ini.Write("Name", "Ana Silva", "User");

                Assert.Equal("Ana Silva", ini.Read("Name", "User"));
                Assert.Equal("abc", ini.Read("Token", "UserToken"));
                Assert.True(ini.KeyExists("Email", "User"));
                Assert.False(ini.KeyExists("Email", "UserToken"));
                // A missing key reads back as the empty string, not null, so KeyExists is the way
                // to tell absence apart.
                Assert.Equal("", ini.Read("Missing", "User"));

                ini.DeleteKey("Token", "UserToken");
                Assert.False(ini.KeyExists("Token", "UserToken"));
                // Deleting a section removes every key in it, so both Email and Name are gone
                // afterwards.
                ini.DeleteSection("User");
                Assert.False(ini.KeyExists("Email", "User"));
                Assert.Equal("", ini.Read("Name", "User"));
            }
        }

        [Fact]
        public void ReadsAFileWrittenByHand()
        {
            using (Workspace workspace = new Workspace())
            {
                workspace.WriteConfig("App.ini", "; web service\r\n[URL]\r\n  BaseUrl = http://localhost:8080 \r\nLogin_Check=/login\r\n\r\n[other]\r\nBaseUrl=no\r\n");
                // Built from the current directory, which Workspace set to its root, so this
                // points at the file just written.
                IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");

                // Section and key names match without regard to case, and spaces around key and
                // value are trimmed; the same key under another section stays separate.
                Assert.Equal("http://localhost:8080", ini.Read("baseurl", "url"));
                Assert.Equal("/login", ini.Read("Login_Check", "URL"));
                ini.Write("NewPatient", "/patients", "URL");
                Assert.Equal("/patients", ini.Read("NewPatient", "URL"));
                Assert.Equal("no", ini.Read("BaseUrl", "other"));
            }
        }
    }
}
