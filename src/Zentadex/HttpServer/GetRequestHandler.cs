/*
 * Decides whether a GET request may act, then turns its query string into a light command. Process
 * applies the token check and hands over to processaction, which lowercases the action value,
 * reads colors and numbers from the query with fallbacks, and calls the matching BusylightManager
 * method. Every query it handles except currentpresence is kept in lastparameters so that
 * SynchronizeLight can replay it later. A currentpresence query returns, as JSON, the state that
 * the manager methods last recorded.
 */
using System;
using System.ServiceProcess;
using System.IO.Pipes;
using Busylight;
using Newtonsoft.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using Zentadex.HttpServer;
using Zentadex.BusylightManager;

namespace Zentadex.HttpServer
{
    class GetRequestHandler
    {
        /// <summary>
        /// Query of the last GET request that went through processaction, or null before any did.
        /// Unknown and action-less queries are kept too, but currentpresence queries are not.
        /// SynchronizeLight replays it only when no POST command is stored.
        /// </summary>
        internal static System.Collections.Specialized.NameValueCollection lastparameters = null;

        internal static string Process(System.Collections.Specialized.NameValueCollection parameters, System.Net.IPAddress remoteaddress, System.Collections.Specialized.NameValueCollection Headers)
        {

            // A token is needed unless all three conditions hold: the peer is loopback, there is
            // no Origin header, and Sec-Fetch-Site is absent or "none". A local script therefore
            // passes freely, while a browser page on the same machine, whose requests carry those
            // headers, must still authenticate.
            if (!System.Net.IPAddress.IsLoopback(remoteaddress) || Headers.Get("Origin") != null || (Headers.Get("Sec-Fetch-Site") ?? "none") != "none")
            {
                // Request is not from localhost, or a web page sent it, so check if the request is authenticated
                string[] tokenParam = parameters.GetValues("accesstoken");
                string tokenHeader = Headers.Get("http_token");

                // The accesstoken query value is checked first. When it is present, the http_token
                // header is ignored, even if the header alone is right. Only the first accesstoken
                // value counts.
                if (tokenParam == null && tokenHeader == null)
                {
                    // [secret] was not set, the request is a foul one! Throw it back!
                    Logger.WriteLine($"http_token not found.");
                    return "Access denied";
                }
                else if (tokenParam != null)
                {
                    // secret was set, but is it the correct password?
                    if (tokenParam[0] != Zentadex.BusylightManager.BLProperties.http_token)
                    {
                        Logger.WriteLine($"http_token invalid.");
                        return "Access denied";
                    }
                }
                else if (tokenHeader != BLProperties.http_token)
                {
                    Logger.WriteLine($"http_token invalid.");
                    return "Access denied.";
                }
            }

            // Reached only by requests that passed the token check or did not need it.
            return processaction(parameters);
        }

        /// <summary>
        /// SynchronizeLight also calls this with a stored query, and that call skips the token
        /// check. When the query has no action value at all, the result is the OK JSON and the
        /// query is still stored.
        /// </summary>
        internal static string processaction(System.Collections.Specialized.NameValueCollection parameters)
        {

            var status = "{ \"response\": \"OK\"}";

            var action = parameters.GetValues("action");

            if (action != null)
            {
                // Action names are matched here without regard to case, unlike the POST path, so
                // action=LIGHT works. Only the first action value is used.
                switch (action[0].ToLower())
                {
                    // Example: ?action=light&red=255&blue=10 lights the device with red 255, green
                    // 0 and blue 10.
                    case "light":
                        var color = ParseColor(parameters);
                        BusylightManager.BusylightManager.Light("HTTP", "Presence", "Light", color);
                        break;
                    case "alert":
                        var alertColor = ParseColor(parameters);
                        // A missing sound falls back to 3 and a missing volume to 75. Both ints
                        // are cast directly to the enum types.
                        var alertSound = TryGetValue("sound", parameters, 3);
                        var alertVolume = TryGetValue("volume", parameters, 75);
                        BusylightManager.BusylightManager.Alert("HTTP", "Alert", "Alert", alertColor, (Busylight.BusylightSoundClip)alertSound, (Busylight.BusylightVolume)alertVolume);
                        break;
                    case "blink":
                        var blinkColor = ParseColor(parameters);
                        // ontime and offtime fall back to 5 each. Blink stores them as bytes in
                        // its JSON parameter but passes the ints to the device.
                        var blinkOn = TryGetValue("ontime", parameters, 5);
                        var blinkOff = TryGetValue("offtime", parameters, 5);
                        BusylightManager.BusylightManager.Blink("HTTP", "Presence", "Blink", blinkColor, blinkOn, blinkOff);
                        break;
                    case "jingle":
                        var jingleColor = ParseColor(parameters);
                        var jingle = TryGetValue("sound", parameters, 1);
                        var jingleVolume = TryGetValue("volume", parameters, 75);
                        BusylightManager.BusylightManager.Jingle("HTTP", "Alert", "Alert", jingleColor, (Busylight.BusylightJingleClip)jingle, (Busylight.BusylightVolume)jingleVolume);
                        break;
                    case "pulse":
                        var pulseColor = ParseColor(parameters);
                        BusylightManager.BusylightManager.Pulse("HTTP", "Presence", "Pulse", pulseColor);
                        break;
                    case "colorwithflash":
                        var cwfColor = ParseColor(parameters);
                        // The flash color is read from flashred, flashgreen and flashblue.
                        var cwfFlash = ParseColor(parameters, "flash");
                        BusylightManager.BusylightManager.ColorWithFlash("HTTP", "Presence", "Flash", cwfColor, cwfFlash);
                        break;
                    case "off":
                        BusylightManager.BusylightManager.Off("HTTP", "Presence", "Off");
                        break;

                    case "currentpresence":
                        // Reports the sender, event type, event name and parameter that the
                        // BusylightManager methods last recorded. mycommand and runningcommand are
                        // filled with the same values.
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

                        status = Newtonsoft.Json.JsonConvert.SerializeObject(msg);
                        return status; // a presence query is not kept for SynchronizeLight
                    default:
                        // An unknown action still falls through to the lastparameters assignment
                        // below.
                        status = "{ \"response\": \"UNKNOWN COMMAND\"}";
                        break;
                }
            }

            lastparameters = parameters;
            return status;
        }

        /// <summary>
        /// Each channel is read as an int from prefix+red, prefix+blue and prefix+green, with 0 for
        /// any key that is absent. An empty query therefore yields a color with every channel at 0.
        /// </summary>
        private static Busylight.BusylightColor ParseColor(System.Collections.Specialized.NameValueCollection parameters, string prefix = "")
        {
            var result = new Busylight.BusylightColor();
            result.RedRgbValue = TryGetValue(prefix + "red",parameters, 0);
            result.BlueRgbValue = TryGetValue(prefix + "blue", parameters, 0);
            result.GreenRgbValue = TryGetValue(prefix + "green", parameters, 0);
            return result;
        }

        /// <summary>
        /// Returns the first value for key, or defaultvalue when the key is absent.
        /// </summary>
        private static string TryGetStringValue(string key, System.Collections.Specialized.NameValueCollection parameters, string defaultvalue = "" ) {
            string result = defaultvalue;

            var outvalue = parameters.GetValues(key);
            if (outvalue != null)
            {
                result = outvalue[0];
            }

            return result;
            }


        private static int TryGetValue(string key, System.Collections.Specialized.NameValueCollection parameters, int defaultvalue = 0)
        {
            int result = defaultvalue;

             var outvalue = parameters.GetValues(key);
                if (outvalue != null)
                {
                    // When the key is present but is not an int, TryParse writes 0 into result.
                    // For example, volume=abc gives 0, not the fallback 75.
                    Int32.TryParse(outvalue[0], out result);
                }

            return result;
        }
    }
}
