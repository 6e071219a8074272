/*
 * Tests that talk to the running HTTP server as a client would, by GET queries and JSON POST
 * bodies. They read the result off BusylightDevice: either Showing, the effect lit last, or the
 * lines it printed. GetRequestHandler, BusylightManager and CommandForm are also called directly
 * to check access rules, detached lights and window messages. All tests share one server, one
 * port, one static device and the manager's remembered command, which is why parallel runs are
 * switched off.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Busylight;
using Newtonsoft.Json;
using Xunit;
using Zentadex;
using Zentadex.BusylightManager;
using Zentadex.HttpServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusylightHttp.Tests
{
    public class BusylightHttpTests
    {
        const string Ok = "{ \"response\": \"OK\"}";

        /// <summary>
        /// xUnit builds a new instance for each test, so the null check keeps a single server for
        /// the whole run.
        /// </summary>
        public BusylightHttpTests()
        {
            // as Program.Main starts it
            if (Program.httpServer == null)
            {
                Program.httpServer = new Zentadex.HttpServer.HttpServer(BLProperties.http_uri);
            }
        }

        static string Send(string query, string post = null, string uri = null)
        {
            using (var client = new WebClient())
            {
                // The query is appended straight to the base URI, so an empty query posts to the
                // root.
                uri = (uri ?? BLProperties.http_uri) + query;
                // WebClient throws WebException for an error status, which the tests catch to read
                // the status code.
                return post == null ? client.DownloadString(uri) : client.UploadString(uri, post);
            }
        }

        static string Command(string action, object parameter, string sender = "test", string eventname = "Test")
        {
            // The parameter is serialized twice, so it travels as a JSON string inside the body:
            // new { RedRgbValue = 7 } becomes "parameter":"{\"RedRgbValue\":7}".
            return JsonConvert.SerializeObject(new { action, sender, eventtype = "Presence", eventname, parameter = JsonConvert.SerializeObject(parameter) });
        }

        static string Printed(Action action)
        {
            var output = Console.Out;
            var printed = new System.IO.StringWriter();
            // Captures what Show prints during the action. The finally puts the console back even
            // when an assertion inside fails.
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }
            // Each printed line loses its prefix and the lines are joined with "|", so an alert
            // followed by a light reads "Alert ...|Light 0,1,0". When nothing is printed the
            // result is "".
            return printed.ToString().Replace("Busylight: ", "").Trim().Replace(Environment.NewLine, "|");
        }

        /// <summary>
        /// These GET commands leave values out. The expected lines show what the server fills in:
        /// sound 3 and volume 75 for an alert, offtime 5 for a blink, clip 1 for a jingle, and 0
        /// for each color part not given.
        /// </summary>
        [Theory]
        [InlineData("light&red=100", "Light 100,0,0")]
        [InlineData("alert&red=100", "Alert 100,0,0 sound 3 volume 75")]
        [InlineData("blink&green=20&ontime=2", "Blink 0,20,0 ontime 2 offtime 5")]
        [InlineData("jingle&blue=30&volume=50", "Jingle 0,0,30 clip 1 volume 50")]
        [InlineData("pulse&red=1&green=2&blue=3", "Pulse 1,2,3")]
        [InlineData("colorwithflash&red=10&flashblue=90", "ColorWithFlash 10,0,0 flash 0,0,90")]
        [InlineData("off", "Off")]
        public void Get_CommandReachesTheLight(string query, string showing)
        {
            // The reply is the fixed OK body, and Showing holds the one effect the command lit.
            Assert.Equal(Ok, Send("?action=" + query));
            Assert.Equal(showing, BusylightDevice.Showing);
        }

        /// <summary>
        /// The AlertSpecificTime case sends repeatsteps 16 and expects steps 20 on the light.
        /// </summary>
        [Theory]
        [InlineData("Light", "{'RedRgbValue':7}", "Light 7,0,0")]
        [InlineData("Alert", "{'color':{'BlueRgbValue':9},'clip':2,'volume':40}", "Alert 0,0,9 sound 2 volume 40")]
        [InlineData("Alert2", "{'color':{'RedRgbValue':9},'clip':2,'volume':40,'repeatsteps':4}", "Alert 9,0,0 sound 2 volume 40 steps 4")]
        [InlineData("AlertSpecificTime", "{'color':{'RedRgbValue':9},'clip':2,'volume':40,'repeatsteps':16}", "Alert 9,0,0 sound 2 volume 40 steps 20")]
        [InlineData("AlertAndReturn", "{'color':{'RedRgbValue':9},'clip':2,'volume':40}", "Alert 9,0,0 sound 2 volume 40|Light 0,1,0")]
        [InlineData("Jingle", "{'color':{'GreenRgbValue':3},'clip':5,'volume':60}", "Jingle 0,3,0 clip 5 volume 60")]
        [InlineData("Pulse", "{'color':{'GreenRgbValue':3}}", "Pulse 0,3,0")]
        [InlineData("ColorWithFlash", "{'color':{'GreenRgbValue':3},'flash':{'RedRgbValue':8}}", "ColorWithFlash 0,3,0 flash 8,0,0")]
        [InlineData("Blink", "{'color':{'GreenRgbValue':3},'ontime':1,'offtime':9}", "Blink 0,3,0 ontime 1 offtime 9")]
        [InlineData("Off", "{}", "Off")]
        public void Post_CommandReachesTheLight(string action, string parameter, string lights)
        {
            // Green 1 is lit first, outside the capture, so AlertAndReturn has an effect to show
            // again; the expected "|Light 0,1,0" comes from it.
            Send("?action=light&green=1");
            // The parameter text is parsed to a JSON object here, and Command serializes it again.
            Assert.Equal(lights, Printed(() => Assert.Equal(Ok, Send("", Command(action, JsonConvert.DeserializeObject(parameter))))));
        }

        [Fact]
        public void UnknownOrUnreadableCommand_LeavesTheLight()
        {
            Send("?action=light&blue=2");
            // An unknown GET action is answered with UNKNOWN COMMAND.
            Assert.Equal("{ \"response\": \"UNKNOWN COMMAND\"}", Send("?action=dance"));
            // An unknown POST action is still answered OK but lights nothing, so the capture is
            // empty.
            Assert.Equal("", Printed(() => Assert.Equal(Ok, Send("", Command("Dance", new { })))));
            // A body whose parameter is not valid JSON is answered with ERROR.
            Assert.Equal("{ \"response\": \"ERROR\"}", Send("", "{'action':'Light','parameter':'{x'}"));
            // A body that is not complete JSON is refused with status 400.
            var error = Assert.Throws<WebException>(() => Send("", "{'action':"));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)error.Response).StatusCode);
            // None of these requests changed the blue 2 lit at the start.
            Assert.Equal("Light 0,0,2", BusylightDevice.Showing);
        }

        [Fact]
        public void CurrentPresence_NamesTheLastCommand()
        {
            // The sender "me" and eventname "Busy" differ from Command's defaults, so the reply
            // can only match this command.
            Send("", Command("Pulse", new { color = new { RedRgbValue = 4 } }, "me", "Busy"));
            // The GET and the POST form of currentpresence are checked with the same assertions.
            foreach (var reply in new[] { Send("?action=currentpresence"), Send("", "{'action':'currentpresence'}") })
            {
                var presence = JsonConvert.DeserializeObject<BusylightHubPresenceResponse>(reply).mycommand;
                Assert.Equal(new[] { "me", "Presence", "Busy" }, new[] { presence.sender, presence.eventtype, presence.eventname });
                // The parameter comes back as serialized JSON text, so the color is looked for as
                // a substring.
                Assert.Contains("\"RedRgbValue\":4", presence.parameter);
            }
        }

        [Fact]
        public void RemoteRequest_NeedsTheToken()
        {
            // A non-loopback sender, so an access token is required.
            var remote = IPAddress.Parse("192.0.2.1");
            var noHeaders = new NameValueCollection();
            // With no token, or a wrong one in the query, the reply is "Access denied". A wrong
            // http_token header gets "Access denied." with a period.
            Assert.Equal("Access denied", GetRequestHandler.Process(new NameValueCollection { { "action", "off" } }, remote, noHeaders));
            Assert.Equal("Access denied", GetRequestHandler.Process(new NameValueCollection { { "action", "off" }, { "accesstoken", "wrong" } }, remote, noHeaders));
            Assert.Equal("Access denied.", GetRequestHandler.Process(new NameValueCollection { { "action", "off" } }, remote, new NameValueCollection { { "http_token", "wrong" } }));

            // The right token works both in the query as accesstoken and in the http_token header.
            Assert.Equal(Ok, GetRequestHandler.Process(new NameValueCollection { { "action", "pulse" }, { "red", "6" }, { "accesstoken", BLProperties.http_token } }, remote, noHeaders));
            Assert.Equal("Pulse 6,0,0", BusylightDevice.Showing);
            Assert.Equal(Ok, GetRequestHandler.Process(new NameValueCollection { { "action", "off" } }, remote, new NameValueCollection { { "http_token", BLProperties.http_token } }));
            Assert.Equal("Off", BusylightDevice.Showing);

            // a web page's request from this machine
            Assert.Equal("Access denied", GetRequestHandler.Process(new NameValueCollection { { "action", "light" } }, IPAddress.Loopback, new NameValueCollection { { "Origin", "http://page.example" } }));
            // Loopback alone is not enough: an Origin header or Sec-Fetch-Site cross-site is
            // refused, while Sec-Fetch-Site none is allowed.
            Assert.Equal("Access denied", GetRequestHandler.Process(new NameValueCollection { { "action", "light" } }, IPAddress.Loopback, new NameValueCollection { { "Sec-Fetch-Site", "cross-site" } }));
            Assert.Equal(Ok, GetRequestHandler.Process(new NameValueCollection { { "action", "off" } }, IPAddress.Loopback, new NameValueCollection { { "Sec-Fetch-Site", "none" } }));
            using (var client = new WebClient())
            {
                client.Headers.Add("Origin", "http://page.example");
                // Through the real server, the refusal of a request with an Origin comes back as
                // status 401.
                var error = Assert.Throws<WebException>(() => client.UploadString(BLProperties.http_uri, Command("Light", new { RedRgbValue = 5 })));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            }
            // The light still shows the Off from the allowed request before.
            Assert.Equal("Off", BusylightDevice.Showing);
        }

        [Fact]
        public void NoLight_Answers404_AndAttachedAgainShowsTheLastCommand()
        {
            // Clears the manager's private static lastcommand so that no command from another test
            // can be the one shown again.
            typeof(Zentadex.BusylightManager.BusylightManager).GetField("lastcommand", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // the last GET command is shown while no POST came, then the last POST command
            foreach (var post in new[] { null, Command("Light", new { BlueRgbValue = 11 }) })
            {
                // The first pass sends only a GET; the second adds a POST for the same color.
                Send(post == null ? "?action=light&blue=11" : "", post);
                // The currentpresence queries run between the command and the detach, and the
                // expected result shows that they do not replace the remembered command.
                Send("?action=currentpresence");
                Send("", "{'action':'currentpresence'}");
                // Detach sets Showing to "" and fires AttachedChanged, where KuandoSDK's handler
                // finds no light and shows nothing.
                BusylightDevice.Detach();
                try
                {
                    var error = Assert.Throws<WebException>(() => Send("?action=off"));
                    // With no light attached the server answers 404.
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                    Assert.Equal("", BusylightDevice.Showing);
                }
                finally
                {
                    // Attach sets Showing to "Off" and fires the event again, so the Light line
                    // expected next can only come from the handler showing the remembered command.
                    // This runs in finally so a failed assertion still leaves the light attached
                    // for later tests.
                    BusylightDevice.Attach();
                }
                Assert.Equal("Light 0,0,11", BusylightDevice.Showing);
            }
        }

        [Fact]
        public void JingleAndColor_KeepsTheColorLit()
        {
            // Calls the manager directly; the Light line after the Jingle line shows the color
            // stays lit.
            Assert.Equal("Jingle 12,0,0 clip 2 volume 30|Light 12,0,0", Printed(() =>
                Zentadex.BusylightManager.BusylightManager.JingleAndColor("test", "Alert", "Jingle", new BusylightColor { RedRgbValue = 12 }, (BusylightJingleClip)2, (BusylightVolume)30, "")));
        }

        [Fact]
        public void CopyData_ReachesTheLight()
        {
            var data = new SCopyData { lpData = Command("Pulse", new { color = new { GreenRgbValue = 13 } }) };
            // Unmanaged memory for the structure, the kind of block a WM_COPYDATA LParam points
            // to.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, pointer, false);
            try
            {
                using (var form = new CommandForm())
                {
                    // Reading Handle creates the window; 0x004A is WM_COPYDATA.
                    var message = Message.Create(form.Handle, 0x004A, IntPtr.Zero, pointer);
                    // WndProc is protected, so it is called by reflection with the built message.
                    typeof(CommandForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { message });
                }
            }
            finally
            {
                // Frees any memory StructureToPtr allocated for the structure's fields before the
                // block itself is freed.
                Marshal.DestroyStructure(pointer, typeof(SCopyData));
                Marshal.FreeHGlobal(pointer);
            }
            Assert.Equal("Pulse 0,13,0", BusylightDevice.Showing);
        }

        [Fact]
        public void Settings_TokenIsKept_AndANewUriMovesTheServer()
        {
            string token = BLProperties.http_token;
            // The token in use is the one saved in the registry under http_token.
            Assert.Equal(token, Zentadex.Registry.GetStringValue("http_token"));
            BLProperties.NewToken();
            Assert.NotEqual(token, BLProperties.http_token);

            string old = BLProperties.http_uri;
            // Assigning a new URI moves the server: the new port answers, and a request to the old
            // URI fails.
            BLProperties.http_uri = "http://localhost:8990/";
            try
            {
                Assert.Equal(Ok, Send("?action=off"));
                Assert.Throws<WebException>(() => Send("?action=off", null, old));
            }
            finally
            {
                // Restored in finally so that later tests still find the server at the usual URI.
                BLProperties.http_uri = old;
            }
        }
    }
}
