// Stand-in for the Kuando Busylight USB light: it drives no hardware, it keeps what the light
// shows now and prints it as one line on standard output. Attached from the start.
using System;

namespace Busylight
{
    public static class BusylightDevice
    {
        public static event EventHandler AttachedChanged;

        public static bool IsAttached { get; private set; } = true;

        public static string Showing { get; private set; } = "Off";

        public static void Attach()
        {
            Plug(true);
        }

        public static void Detach()
        {
            Plug(false);
        }

        private static void Plug(bool attached)
        {
            IsAttached = attached;
            Showing = attached ? "Off" : "";
            AttachedChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void Show(string effect)
        {
            if (IsAttached)
            {
                Showing = effect;
                Console.WriteLine("Busylight: " + effect);
            }
        }
    }
}
