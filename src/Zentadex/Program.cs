/*
 * Starts the HTTP server at the configured URI, then keeps the process running CommandForm's
 * message loop on an STA thread.
 */
using System;
using System.Windows.Forms;
using Zentadex.BusylightManager;

namespace Zentadex
{
    static class Program
    {
        internal static HttpServer.HttpServer httpServer;

        [STAThread]
        static void Main()
        {
            httpServer = new HttpServer.HttpServer(BLProperties.http_uri);
            Application.Run(new CommandForm());
        }
    }
}
