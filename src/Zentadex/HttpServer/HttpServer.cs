/*
 * Runs a local HTTP listener that turns GET query strings and POST JSON bodies into Busylight
 * commands. A dedicated thread keeps one accept pending, and ListenerCallback refuses every
 * request while no light is supported, checks the access token, and then passes GET requests to
 * GetRequestHandler and POST requests to BusylightManager.processPostRequest. BusylightManager
 * dispatches each command by action to a pair of overloads: the short one builds the JSON
 * parameter, and the full one logs, records the current event and parameter in BLProperties, and
 * drives the device. The last POST body (lastcommand) and the last GET query (lastparameters) are
 * kept so that SynchronizeLight can replay the most recent command.
 */
using System;
using System.ServiceProcess;
using System.IO.Pipes;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Busylight;
using Newtonsoft.Json;
using System.Net;
using Zentadex.HttpServer;
using Zentadex.BusylightManager;
using System.Threading;
using System.Text;

namespace Zentadex.HttpServer
{
    class HttpServer
    {
        /// <summary>
        /// Set only after listener.Start succeeds. The listen loop runs while it is true, and Stop
        /// clears it.
        /// </summary>
        internal bool IsRunning { get; private set; } = false;
        private HttpListener listener = null; // HttpListener for HTTP REST requests

        /// <summary>
        /// uri is an HttpListener prefix. A malformed prefix, a port already in use or a missing
        /// URL reservation makes Prefixes.Add or Start throw, which lands in the catch below and
        /// leaves the listener thread unstarted.
        /// </summary>
        internal HttpServer(string uri)
        {
            try
            {
                // Create and start the HttpListener from url prefix
                listener = new HttpListener();
                listener.Prefixes.Add(uri);
                 
                // start listener
                listener.Start();
                // Set before the thread starts so that the listen loop does not exit on its first
                // check.
                IsRunning = true;


                // create a new thread listening for HTTP requests
                Thread thread = new Thread(listen);
                thread.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Exception in HTTP Server: " + ex);
                // On failure the HTTP feature is turned off in BLProperties and OnError
                // subscribers are notified. Because this runs inside the constructor, only
                // handlers attached before construction see the error.
                Zentadex.BusylightManager.BLProperties.http_enabled = false;
                onError?.Invoke(ex);
            }

        }

        /// <summary>
        /// Runs on its own thread. Each pass starts one asynchronous accept and blocks until that
        /// accept completes. The request is handled in ListenerCallback on another thread, so that
        /// handling can overlap with the next accept.
        /// </summary>
        private void listen()
        {
            while (IsRunning)
            {
                // continue listening for requests (Asynchronously)
                IAsyncResult result = listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
                // Returns once a request has been accepted, not when it has been answered.
                result.AsyncWaitHandle.WaitOne();
            }
            // Reached once Stop has cleared IsRunning and the pending wait has returned.
            listener.Close();
        }

        private void ListenerCallback(IAsyncResult result)
        {
            try
            {
                // handles the HTTP request
                var context = listener.EndGetContext(result);

                // Default body. GET and device-less requests overwrite it, and POST overwrites it
                // only on denial.
                var status = "OK";
                var request = context.Request;
                // While no light is supported, every request gets 404 NO_DEVICE, before any token
                // check.
                if (BusylightManager.BusylightManager.BusylightConnected)
                {
                    if (request.HttpMethod == "GET")
                    {
                        // The GET reply always keeps the default status code, and a denial appears
                        // only in the text body.
                        status = GetRequestHandler.Process(request.QueryString, request.RemoteEndPoint.Address, request.Headers);
                        // close the response stream and send response to Client
                        SendResponse(context, status);
                    }
                    else if (request.HttpMethod == "POST")
                    {
                            // check if request is authenticated if not local host, or if a web page sent it.
                            var authenticated = true;
                            // Same local-only rule as GetRequestHandler.Process. POST, however,
                            // accepts the token only from the http_token header, never from the
                            // query.
                            if (!System.Net.IPAddress.IsLoopback(request.RemoteEndPoint.Address) || request.Headers.Get("Origin") != null || (request.Headers.Get("Sec-Fetch-Site") ?? "none") != "none")
                            {
                        
                                var tokenHeader = request.Headers.Get("http_token");

                                // A missing header also fails the comparison below, so both
                                // branches log and deny it.
                                if (tokenHeader == null)
                                {
                                    Logger.WriteLine($"http_token invalid.");
                                    status = "Access denied.";
                                    authenticated = false;
                                }
                                if (tokenHeader != BLProperties.http_token)
                                {
                                    Logger.WriteLine($"http_token invalid.");
                                    status = "Access denied.";
                                    authenticated = false;
                                }
                        
                            }
                            if (authenticated)
                            {
                                // processPostRequest writes the response itself, including its
                                // status code.
                                PostRequestHandler.Process(context);
                            }
                            else
                        {
                            context.Response.StatusCode = 401;    // this HTTP code tells the client they are not allowed to do what they want. The rest of the response could contain a reason.
                            SendResponse(context, status);
                        }
                        
                    }
                }
                else
                {
                    // Sent as plain text, not JSON, so clients must check the 404 status or this
                    // body.
                    status = "NO_DEVICE";
                    context.Response.StatusCode = 404;
                    Logger.WriteLine("No Busylight Device connected!! Sending 404 NO_DEVICE");
                    // close the response stream and send response to Client
                    SendResponse(context, status);
                }
                
            }
            catch (Exception ex)
            {
                // error processing the HTTP request, log error
                Logger.WriteLine("Exception: " + ex);
            }
        }

        /// <summary>
        /// Every path that answers calls this. It writes the whole UTF-8 body and closes the
        /// stream, which completes the response. It must therefore be called once per context, and
        /// any StatusCode change must come before it, because the headers go out with the first
        /// write.
        /// </summary>
        internal static void SendResponse(HttpListenerContext context, string responsestring)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(responsestring);
            // The wildcard CORS header lets any browser page read the reply. Pages still need the
            // token, because browsers add Origin or Sec-Fetch-Site to their requests.
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            // JSON bodies are labeled text/plain as well.
            context.Response.AddHeader("Content-Type", "text/plain");

            // The length is set before writing, so the reply is sent with a fixed Content-Length
            // instead of chunked encoding.
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// IsRunning is cleared first so that the listen loop ends instead of starting another
        /// accept. Abort then makes the pending accept complete and drops any queued requests.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            listener.Abort();   // abort the listener
        }

        // Provides callable events. Multiple hooks can be attached since .net controls this system internally using an invocation list.
        private static event Action<Exception> onError;
        /// <summary>
        /// The add accessor skips a delegate that is already in the invocation list, so attaching
        /// the same handler twice still calls it once. The remove accessor behaves as usual.
        /// </summary>
        public static event Action<Exception> OnError
        {
            add
            {
                // Prevent adding the same event multiple times
                if (onError == null || !onError.GetInvocationList().Contains(value))
                {
                    onError += value;
                }
            }
            remove
            {
                onError -= value;
            }
        }
    }

    /// <summary>
    /// Forwards an authenticated POST to BusylightManager, which reads the body and sends the
    /// reply.
    /// </summary>
    class PostRequestHandler
    {
        internal static void Process(HttpListenerContext context)
        {
            BusylightManager.BusylightManager.processPostRequest(context);
        }
    }
}

namespace Zentadex.BusylightManager
{
    class BusylightManager
    {
        /// <summary>
        /// Raw JSON body of the last POST command other than currentpresence. It is assigned before
        /// the command runs, so it is kept even when the command fails. SynchronizeLight replays
        /// it. Nothing in this class resets it to null.
        /// </summary>
        private static string lastcommand = null;

        /// <summary>
        /// The body must be a BusylightHubCommand whose parameter field is itself a JSON string.
        /// That string is deserialized a second time in processCommand.
        /// </summary>
        internal static void processPostRequest(HttpListenerContext context)
        {
            try
            {

                //we got a new message, lets process it
                var message = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd();
                context.Request.InputStream.Close();
                // then extract it

                Logger.WriteLine("BusylightManager_processPostRequest: Message is [" + message + "]");

                // Invalid JSON throws here. A body of null makes received null, and the action
                // check then throws. Both cases end in the 400 ERROR reply below.
                var received = JsonConvert.DeserializeObject<BusylightHubCommand>(message);

                // Matched exactly and in lowercase, unlike the capitalized action names in
                // processCommand. This query leaves lastcommand untouched.
                if (received.action == "currentpresence")
                {
                    // as we received a current presence message, we respond with the current state

                    var msg = new Busylight.BusylightHubPresenceResponse();

                    // then we reply with the commands
                    msg.mycommand.sender = BLProperties.busylight.mydatasource;
                    msg.mycommand.eventtype = BLProperties.busylight.ActualEventType;
                    msg.mycommand.eventname = BLProperties.busylight.ActualEventName;
                    msg.mycommand.parameter = BLProperties.ActualParameter;

                    msg.runningcommand.sender = BLProperties.busylight.mydatasource;
                    msg.runningcommand.eventtype = BLProperties.busylight.ActualEventType;
                    msg.runningcommand.eventname = BLProperties.busylight.ActualEventName;
                    msg.runningcommand.parameter = BLProperties.ActualParameter;

                    // create json as response
                    var response = Newtonsoft.Json.JsonConvert.SerializeObject(msg);

                    // Replies with the JSON text directly, without an OK wrapper.
                    Zentadex.HttpServer.HttpServer.SendResponse(context, response);
                }
                else
                {
                    lastcommand = message;
                    // close the response stream and send response to Client
                    // don't wait for callback as the result does not depend on the reponse
                    string response = processCommand(received);
                    Zentadex.HttpServer.HttpServer.SendResponse(context, response);
                }

                
            }
            catch (Exception ex)
            {
                Logger.WriteLine("BusylightManager_processExternalMessage: Exception" + ex);
                // Set before SendResponse, because the status line goes out with the first write.
                context.Response.StatusCode = 400;
                Zentadex.HttpServer.HttpServer.SendResponse(context, "{ \"response\": \"ERROR\"}");
            }
        }

        /// <summary>
        /// Runs a JSON command without an HTTP context and discards the response string from
        /// processCommand. Parse errors are not caught here and reach the caller. SynchronizeLight
        /// uses this to replay lastcommand.
        /// </summary>
        internal static void ExternalMessageReceived(string message)
        {

            Logger.WriteLine("BusylightManager_ExternalMessageReceived: Message is [" + message + "]");

            var received = JsonConvert.DeserializeObject<BusylightHubCommand>(message);

            processCommand(received);

        }

        /// <summary>
        /// Records the raw parameter string, then deserializes it into the parameter type for the
        /// action and calls the full overload with that same string. currentpresence therefore
        /// later reports exactly the text the client sent.
        /// </summary>
        internal static string processCommand(BusylightHubCommand received)
        {
            string response = "{ \"response\": \"OK\"}";
            try
            {
                
                Logger.WriteLine("BusylightManager_processCommand: Action is [" + received.action + "]");
                Logger.WriteLine("BusylightManager_processCommand: Parameter is [" + received.parameter + "]");
                
                // Assigned before the switch, so an unknown action or a failed parse still
                // replaces the recorded parameter.
                BLProperties.ActualParameter = received.parameter;

                // Matching is case-sensitive: "light" falls to default, which only logs and still
                // returns OK.
                switch (received.action)
                {

                    case "Light":
                        var lightparam = JsonConvert.DeserializeObject<BusylightColor>(received.parameter);
                        Light(received.sender, received.eventtype, received.eventname, lightparam, received.parameter);
                        break;

                    case "Alert":
                        var alertparam = JsonConvert.DeserializeObject<BusylightHubAlertParameter>(received.parameter);
                        Alert(received.sender, received.eventtype, received.eventname, alertparam.color, alertparam.clip, alertparam.volume, received.parameter);
                        break;

                    case "Alert2":
                        var alert2param = JsonConvert.DeserializeObject<BusylightHubAlert2Parameter>(received.parameter);
                        Alert2(received.sender, received.eventtype, received.eventname, alert2param.color, alert2param.clip, alert2param.volume, alert2param.repeatsteps, received.parameter);
                        break;

                    case "Jingle":
                        var jingleparam = JsonConvert.DeserializeObject<BusylightHubJingleParameter>(received.parameter);
                        Jingle(received.sender, received.eventtype, received.eventname, jingleparam.color, jingleparam.clip, jingleparam.volume, received.parameter);
                        break;

                    case "Pulse":
                        var pulseparam = JsonConvert.DeserializeObject<BusylightHubPulseParameter>(received.parameter);
                        Pulse(received.sender, received.eventtype, received.eventname, pulseparam.color, received.parameter);
                        break;

                    case "AlertAndReturn":
                        // AlertAndReturn reuses the Alert parameter shape.
                        var alertandreturnparam = JsonConvert.DeserializeObject<BusylightHubAlertParameter>(received.parameter);
                        AlertAndReturn(received.sender, received.eventtype, received.eventname, alertandreturnparam.color, alertandreturnparam.clip, alertandreturnparam.volume, received.parameter);
                        break;

                    case "ColorWithFlash":
                        var cwfparam = JsonConvert.DeserializeObject<BusylightHubColorWithFlashParameter>(received.parameter);
                        ColorWithFlash(received.sender, received.eventtype, received.eventname, cwfparam.color, cwfparam.flash, received.parameter);
                        break;

                    case "AlertSpecificTime":
                        var alertspecificparam = JsonConvert.DeserializeObject<BusylightHubAlertSpecificTimeParameter>(received.parameter);
                        // repeatsteps is passed as the seconds argument. AlertSpecificTime
                        // converts it to device time units before sending it.
                        AlertSpecificTime(received.sender, received.eventtype, received.eventname, alertspecificparam.color, alertspecificparam.clip, alertspecificparam.volume, alertspecificparam.repeatsteps, received.parameter);
                        break;

                    case "Blink":
                        var blinkparam = JsonConvert.DeserializeObject<BusylightHubBlinkParameter>(received.parameter);
                        Blink(received.sender, received.eventtype, received.eventname, blinkparam.color, blinkparam.ontime, blinkparam.offtime, received.parameter);
                        break;
                    // The parameter is ignored here, and the Off overload records an empty one.
                    case "Off":
                        Off(received.sender, received.eventtype, received.eventname);
                        break;
                    default:
                        Logger.WriteLine("Pipeserver_MessageReceived: Action is unknown: [" + received.action + "]");
                        break;

                }

            }
            catch (Exception ex)
            {
                // Malformed parameter JSON lands here. So does a parameter of JSON null, which
                // yields a null object whose fields then throw.
                Logger.WriteLine("Pipeserver_MessageReceived: Exception" + ex);
                response = "{ \"response\": \"ERROR\"}";
            }
            return response;
        }
        /// <summary>
        /// Replays the last command. A stored POST command always wins over stored GET parameters,
        /// even when a GET request arrived later, because lastcommand is never reset once assigned.
        /// </summary>
        internal static void SynchronizeLight()
        {
            if (lastcommand != null)
            {
                BusylightManager.ExternalMessageReceived(lastcommand);
            }
            else if (GetRequestHandler.lastparameters != null)
            {
                GetRequestHandler.processaction(GetRequestHandler.lastparameters);
            }

        }


        /// <summary>
        /// Each short overload like this one builds the parameter object a POST client would send,
        /// serializes it, and calls the full overload. GET requests and internal callers therefore
        /// record the same JSON shape as POST clients.
        /// </summary>
        public static void Jingle(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightJingleClip jingle, BusylightVolume volume)
        {

            var msg = new BusylightHubJingleParameter();
            msg.color = blcolor;
            msg.clip = jingle;
            msg.volume = volume;
            var param = JsonConvert.SerializeObject(msg);

            Jingle(datasource, eventtype, eventname, msg.color, msg.clip, msg.volume, param);

        }
        /// <summary>
        /// The full overloads share one pattern: log the call, store the event type, event name,
        /// data source and parameter on BLProperties, then drive the device. The stored values are
        /// what currentpresence reports.
        /// </summary>
        public static void Jingle(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightJingleClip jingle, BusylightVolume volume, string parameter)
        {
            string eventlog = "BusylightManager.Jingle: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] jingle: [" + jingle
                    + "] volume: [" + volume
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            // eventname is passed to the device call as well as stored.
            BLProperties.busylight.Jingle(blcolor, jingle, volume, eventname);
        }

        /// <summary>
        /// Follows the same recording steps as Jingle but calls the device's JingleAndColor.
        /// </summary>
        public static void JingleAndColor(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightJingleClip jingle, BusylightVolume volume, string parameter)
        {
            string eventlog = "BusylightManager.JingleAndColor: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] jingle: [" + jingle
                    + "] volume: [" + volume
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            BLProperties.busylight.JingleAndColor(blcolor, jingle, volume, eventname);
        }
        public static void Alert(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume)
        {

            var msg = new BusylightHubAlertParameter();
            msg.color = blcolor;
            msg.clip = sound;
            msg.volume = volume;

            var param = JsonConvert.SerializeObject(msg);

            // msg's fields are the same values as the arguments. The serialized form is what
            // becomes ActualParameter.
            Alert(datasource, eventtype, eventname, msg.color, msg.clip, msg.volume, param);
        }


        public static void Alert(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume, string parameter)
        {
            string eventlog = "BusylightManager.Alert: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] sound: [" + sound
                    + "] volume: [" + volume
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            BLProperties.busylight.Alert(blcolor, sound, volume, eventname);
        }

        public static void AlertSpecificTime(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume, int seconds)
        {

            var msg = new BusylightHubAlertSpecificTimeParameter();
            msg.color = blcolor;
            msg.clip = sound;
            msg.volume = volume;
            // The JSON keeps the raw seconds in repeatsteps, cut to a byte. The device value is
            // derived in the full overload.
            msg.repeatsteps = (byte)seconds;
            var param = JsonConvert.SerializeObject(msg);

            AlertSpecificTime(datasource, eventtype, eventname, msg.color, msg.clip, msg.volume, seconds, param);
        }


        public static void AlertSpecificTime(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume, int seconds, string parameter)
        {
            string eventlog = "BusylightManager.Alert: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] sound: [" + sound
                    + "] volume: [" + volume
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            // Worked example: 4 s gives 40/8 = 5, and 1 s gives 10/8 = 1 because integer division
            // drops the remainder. The byte cast below keeps only the low 8 bits, so 250 s gives
            // 312, which is sent as 56.
            int timeunits = (seconds * 10) / 8;

            BLProperties.busylight.AlertSpecificTime(blcolor, sound, volume, (byte)timeunits, eventname);
        }

        public static void AlertAndReturn(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume)
        {

            var msg = new BusylightHubAlertParameter();
            msg.color = blcolor;
            msg.clip = sound;
            msg.volume = volume;

            var param = JsonConvert.SerializeObject(msg);
            AlertAndReturn(datasource, eventtype, eventname, msg.color, msg.clip, msg.volume, param);

        }
        public static void AlertAndReturn(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume, string parameter)
        {
            string eventlog = "BusylightManager.AlertAndReturn: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] sound: [" + sound
                    + "] volume: [" + volume
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            BLProperties.busylight.AlertAndReturn(blcolor, sound, volume, eventname);
        }
        /// <summary>
        /// Only a full overload exists. repeatsteps comes straight from the Alert2 JSON and reaches
        /// the device unconverted, unlike the value in AlertSpecificTime.
        /// </summary>
        public static void Alert2(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps, string parameter)
        {
            string eventlog = "BusylightManager.Alert2: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] sound: [" + sound
                    + "] volume: [" + volume
                    + "] repeatsteps: [" + repeatsteps
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;
            BLProperties.ActualParameter = parameter;
            BLProperties.busylight.Alert2(blcolor, sound, volume, repeatsteps, eventname);
        }

        /// <summary>
        /// The parameter is the color's own JSON, the same shape the POST Light action
        /// deserializes.
        /// </summary>
        public static void Light(string datasource, string eventtype, string eventname, BusylightColor blcolor)
        {
            var parameter = JsonConvert.SerializeObject(blcolor);
            Light(datasource, eventtype, eventname, blcolor, parameter);
        }

        public static void Light(string datasource, string eventtype, string eventname, BusylightColor blcolor, string parameter)
        {
            string eventlog = "BusylightManager.Light: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] sound: [" + 0
                    + "] volume: [" + 0
                    + "]";
            // Sound and volume are logged as 0 because a plain light has neither.
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;
            BLProperties.ActualParameter = parameter;

            BLProperties.busylight.Light(blcolor, eventname);
        }

        /// <summary>
        /// Records the bare color JSON as the parameter.
        /// </summary>
        public static void Pulse(string datasource, string eventtype, string eventname, BusylightColor blcolor)
        {
            var parameter = JsonConvert.SerializeObject(blcolor);
            Pulse(datasource, eventtype, eventname, blcolor, parameter);
        }

        public static void Pulse(string datasource, string eventtype, string eventname, BusylightColor blcolor, string parameter)
        {
            string eventlog = "BusylightManager.Pulse: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;
            BLProperties.ActualParameter = parameter;
            BLProperties.busylight.Pulse(blcolor, eventname);
        }
        /// <summary>
        /// Wraps both colors so that the recorded JSON has the color and flash fields that the POST
        /// ColorWithFlash action deserializes.
        /// </summary>
        public static void ColorWithFlash(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightColor flashcolor)
        {
            var msg = new BusylightHubColorWithFlashParameter();
            msg.color = blcolor;
            msg.flash = flashcolor;

            var param = JsonConvert.SerializeObject(msg);
            ColorWithFlash(datasource, eventtype, eventname, blcolor, flashcolor, param);
        }
        public static void ColorWithFlash(string datasource, string eventtype, string eventname, BusylightColor blcolor, BusylightColor flashcolor, string parameter)
        {
            string eventlog = "BusylightManager.ColorWithFlash: datasource: [" + datasource
                + "] eventtype: [" + eventtype
                + "] eventname: [" + eventname
                + "] color: [" + blcolor
                + "] flashcolor: [" + flashcolor
                + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter;

            BLProperties.busylight.ColorWithFlash(blcolor, flashcolor, eventname);
        }
        public static void Blink(string datasource, string eventtype, string eventname, BusylightColor blcolor, int ontime, int offtime)
        {
            var msg = new BusylightHubBlinkParameter();
            msg.color = blcolor;
            // ontime and offtime are cut to bytes only in the JSON. The device receives the full
            // ints.
            msg.ontime = (byte)ontime;
            msg.offtime = (byte)offtime;

            var param = JsonConvert.SerializeObject(msg);
            Blink(datasource, eventtype, eventname, blcolor, ontime, offtime, param);

        }


        public static void Blink(string datasource, string eventtype, string eventname, BusylightColor blcolor, int ontime, int offtime, string parameter)
        {
            string eventlog = "BusylightManager.Blink: datasource: [" + datasource
                    + "] eventtype: [" + eventtype
                    + "] eventname: [" + eventname
                    + "] color: [" + blcolor
                    + "] ontime: [" + ontime
                    + "] offtime: [" + offtime
                    + "]";
            Logger.WriteLine(eventlog);

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = parameter; 

            BLProperties.busylight.Blink(blcolor, ontime, offtime, eventname);
        }


        /// <summary>
        /// Takes no parameter and stores an empty one, so currentpresence afterwards reports "" as
        /// the parameter.
        /// </summary>
        public static void Off(string datasource, string eventtype, string eventname)
        {
            Logger.WriteLine("BusylightManager.Off: datasource: [" + datasource
            + "] eventtype: [" + eventtype
            + "] eventname: [" + eventname
            + "]");

            BLProperties.busylight.ActualEventType = eventtype;
            BLProperties.busylight.ActualEventName = eventname;

            BLProperties.busylight.mydatasource = datasource;

            BLProperties.ActualParameter = "";

            BLProperties.busylight.Off();
        }


        /// <summary>
        /// Checked by ListenerCallback before any other handling: while it is false, every HTTP
        /// request gets 404 NO_DEVICE.
        /// </summary>
        public static bool BusylightConnected
        {
            get => BLProperties.busylight.IsLightSupported;

        }
    }
}
