/*
 * Drives the web service classes against a local TestServer whose base address goes into
 * Config/App.ini, then checks what reached the server: method, path, JSON body and headers. The
 * other tests cover the proxy settings in Proxy.ini, the connection check against BaseUrl, and the
 * stay-signed-in decision taken from User.ini.
 */
using System;
using System.Net;
using JalraLio.Model;
using JalraLio.Services;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

namespace JalraLio.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void SignInPostsTheCredentialsAndReadsTheReply()
        {
            using (Workspace workspace = new Workspace())
            using (TestServer server = new TestServer("{\"token\":\"abc\",\"user\":{\"email\":\"ana@mail.example\",\"name\":\"Ana\"}}"))
            {
                // App.ini maps each route name to a path, and the service sends to BaseUrl
                // followed by that path.
                workspace.WriteConfig("App.ini", "[URL]\nBaseUrl=" + server.BaseUrl + "\nLogin_Check=/api/login_check\n");

                IRestResponse response = new AuthService().login_check(new AuthModel { email = "ana@mail.example", password = "secret" });

                Assert.True(Tools.Tools.IsSuccessful(response));
                Assert.Equal("POST", server.Method);
                Assert.Equal("/api/login_check", server.Path);
                JObject body = JObject.Parse(server.Body);
                Assert.Equal("ana@mail.example", (string)body["email"]);
                Assert.Equal("secret", (string)body["password"]);

                // AuthResponse takes the token from the top of the reply and the name and email
                // from the nested user object.
                AuthResponse auth = new AuthResponse(response.Content);
                Assert.Equal("abc", auth.token);
                Assert.Equal("Ana", auth.name);
                Assert.Equal("ana@mail.example", auth.email);
            }
        }

        [Fact]
        public void PatientListAsksInTheChosenLanguageWithTheToken()
        {
            using (Workspace workspace = new Workspace())
            using (TestServer server = new TestServer("[]"))
            {
                workspace.WriteConfig("App.ini", "[URL]\nBaseUrl=" + server.BaseUrl + "\nPatientList=/api/patients\n");
                // With CultureValue de-DE in BX.ini the route gets the two-letter language as a
                // prefix: "/de" + "/api/patients" gives "/de/api/patients".
                workspace.WriteConfig("BX.ini", "[CultureInfo]\nCultureValue=de-DE\n");

                IRestResponse response = new PatientListService().PatientList("tok");

                Assert.True(Tools.Tools.IsSuccessful(response));
                Assert.Equal("GET", server.Method);
                Assert.Equal("/de/api/patients", server.Path);
                // The token goes out as a bearer Authorization header, and the request also
                // carries bx-application set to WinApp.
                Assert.Equal("Bearer tok", server.Authorization);
                Assert.Equal("WinApp", server.Application);
            }
        }

        [Fact]
        public void ProxyWithANonNumericPortFailsBeforeAnyRequest()
        {
            using (Workspace workspace = new Workspace())
            using (TestServer server = new TestServer("{}"))
            {
                workspace.WriteConfig("App.ini", "[URL]\nBaseUrl=" + server.BaseUrl + "\nLogin_Check=/api/login_check\n");
                // This Proxy.ini replaces the workspace default; with the proxy switched on, a
                // port that is not a number makes the parse throw FormatException.
                workspace.WriteConfig("Proxy.ini", "[Proxy]\nProxyUsed=True\nProxyAddress=127.0.0.1\nProxyPort=eighty\n");

                Assert.Throws<FormatException>(() => new AuthService().login_check(new AuthModel { email = "a", password = "b" }));
                // Received stays empty, so the port is parsed before any request is sent.
                Assert.Empty(server.Received);
            }
        }

        [Fact]
        public void ConnectionIsCheckedAgainstTheServiceInAppIni()
        {
            using (Workspace workspace = new Workspace())
            {
                using (TestServer server = new TestServer("{}"))
                {
                    workspace.WriteConfig("App.ini", "[URL]\nBaseUrl=" + server.BaseUrl + "\n");
                    // The check succeeds while the server listens; once the inner using disposes
                    // it, the same check against the same BaseUrl fails.
                    Assert.True(Tools.Tools.CheckForInternetConnection(new System.Timers.Timer()));
                }
                Assert.False(Tools.Tools.CheckForInternetConnection(new System.Timers.Timer()));
            }
        }

        /// <summary>
        /// Staying signed in needs Keep=true and a PatientList call with the stored token that
        /// succeeds; a 401 reply or Keep=false both give false.
        /// </summary>
        [Theory]
        [InlineData("true", HttpStatusCode.OK, true)]
        [InlineData("true", HttpStatusCode.Unauthorized, false)]
        [InlineData("false", HttpStatusCode.OK, false)]
        public void StayingSignedInNeedsTheChoiceAndATokenTheServiceAccepts(string keep, HttpStatusCode status, bool signedIn)
        {
            using (Workspace workspace = new Workspace())
            using (TestServer server = new TestServer("[]", status))
            {
                workspace.WriteConfig("App.ini", "[URL]\nBaseUrl=" + server.BaseUrl + "\nPatientList=/api/patients\n");
                workspace.WriteConfig("User.ini", "[UserToken]\nToken=tok\n[RememberMe]\nKeep=" + keep + "\n");

                Assert.Equal(signedIn, Tools.Tools.keep_Me_SignedIn());
            }
        }
    }
}
