/*
 * Turns each light request into one effect line for BusylightDevice.Show. The line is built from
 * the effect name, the color as "red,green,blue" and the numbers of the sound, clip, volume or
 * steps. AlertSpecificTime, AlertAndReturn and JingleAndColor call the simpler methods in a fixed
 * order. The device keeps only the latest effect, so the last call decides what stays lit. The
 * constructor also hooks the device's attach event so that a light plugged back in is brought up
 * to date.
 */
namespace Busylight
{
    // drives the Busylight through the Kuando Busylight SDK
    class KuandoSDK
    {
        public string mydatasource { get; set; }
        public string ActualEventType { get; set; }
        public string ActualEventName { get; set; }

        internal KuandoSDK(string datasource)
        {
            mydatasource = datasource;
            // The event is static, so every instance constructed adds another handler.
            // IsLightSupported is read inside the handler because the event fires on detach as
            // well as on attach.
            BusylightDevice.AttachedChanged += (sender, e) =>
            {
                Zentadex.Logger.WriteLine("Busylight attached: " + IsLightSupported);
                if (IsLightSupported)
                {
                    // a light plugged in again shows the last command
                    Zentadex.BusylightManager.BusylightManager.SynchronizeLight();
                }
            };
        }

        internal bool IsLightSupported
        {
            get => BusylightDevice.IsAttached;
        }

        internal void Light(BusylightColor color, string eventname)
        {
            // For red 100 the line is "Light 100,0,0". Show ignores it while no light is attached.
            BusylightDevice.Show("Light " + color);
        }

        internal void Alert(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, string eventname)
        {
            BusylightDevice.Show("Alert " + color + " sound " + (int)sound + " volume " + (int)volume);
        }

        internal void Alert2(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps, string eventname)
        {
            BusylightDevice.Show("Alert " + color + " sound " + (int)sound + " volume " + (int)volume + " steps " + repeatsteps);
        }

        internal void AlertSpecificTime(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte timeunits, string eventname)
        {
            // The time units go out as the steps value, so this produces the same line as Alert2.
            Alert2(color, sound, volume, timeunits, eventname);
        }

        internal void AlertAndReturn(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, string eventname)
        {
            // The current effect is read before the alert so it can be shown again afterwards.
            // With "Light 0,1,0" lit, an alert prints its own line and then "Light 0,1,0" once
            // more.
            string before = BusylightDevice.Showing;
            Alert(color, sound, volume, eventname);
            BusylightDevice.Show(before);
        }

        internal void Jingle(BusylightColor color, BusylightJingleClip clip, BusylightVolume volume, string eventname)
        {
            BusylightDevice.Show("Jingle " + color + " clip " + (int)clip + " volume " + (int)volume);
        }

        internal void JingleAndColor(BusylightColor color, BusylightJingleClip clip, BusylightVolume volume, string eventname)
        {
            // The jingle goes first, so the color shown after it is what stays lit.
            Jingle(color, clip, volume, eventname);
            Light(color, eventname);
        }

        internal void Pulse(BusylightColor color, string eventname)
        {
            BusylightDevice.Show("Pulse " + color);
        }

        internal void ColorWithFlash(BusylightColor color, BusylightColor flash, string eventname)
        {
            BusylightDevice.Show("ColorWithFlash " + color + " flash " + flash);
        }

        internal void Blink(BusylightColor color, int ontime, int offtime, string eventname)
        {
            BusylightDevice.Show("Blink " + color + " ontime " + ontime + " offtime " + offtime);
        }

        internal void Off()
        {
            BusylightDevice.Show("Off");
        }
    }
}
