/*
 * Holds static HTTP server settings, storing the token and URI through Registry and raising
 * StaticPropertyChanged after each setter write. Assigning a new URI restarts Program.httpServer
 * on it before the value is stored. If no token is stored, reading one creates it from a random
 * GUID.
 */
using Busylight;
using System;
using System.ComponentModel;

namespace Zentadex.BusylightManager
{
    class BLProperties
    {

        internal static string ActualParameter { get; set; }
        internal static KuandoSDK busylight = new KuandoSDK("HTTP");

        public static bool http_enabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        internal static void NewToken()
        {
            // A GUID's 16 bytes encode to a 24-character Base64 string; going through the setter
            // also raises the change event.
            http_token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }
        public static string http_token
        {
            get
            {
                string token = Registry.GetStringValue("http_token");
                if(String.IsNullOrEmpty(token))
                {
                    // This first-read path stores the token directly, so no change event is
                    // raised.
                    token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    Registry.SetStringValue("http_token", token);
                }
                return token;
            }
            set
            {
                Registry.SetStringValue("http_token", value);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("http_token"));
            }
        }
        public static string http_uri
        {
            get
            {
                return Registry.GetStringValue("http_uri","http://localhost:8989/");
            }
            set
            {
                string actualUri = Registry.GetStringValue("http_uri", "http://localhost:8989/");
                // Comparing against the stored URI first means reassigning the same address does
                // not restart the server.
                if (actualUri != value && http_enabled)
                {
                    RestarthttpServer(value);
                }
                Registry.SetStringValue("http_uri", value);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("http_uri"));
            }
        }

        internal static void RestarthttpServer(string uri)
        {
            // The running server is stopped before its replacement is created on the new uri.
            Program.httpServer.Stop();
            Program.httpServer = null;
            Program.httpServer = new HttpServer.HttpServer(uri);
        }

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
    
    }
}
