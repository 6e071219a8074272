// Stand-in for the Kuando Busylight SDK: a color of the light, each value 0 to 100.
namespace Busylight
{
    public class BusylightColor
    {
        public int RedRgbValue { get; set; }
        public int GreenRgbValue { get; set; }
        public int BlueRgbValue { get; set; }

        public override string ToString()
        {
            return RedRgbValue + "," + GreenRgbValue + "," + BlueRgbValue;
        }
    }

    // The code only casts numbers to these and reads them from JSON.
    public enum BusylightSoundClip { }
    public enum BusylightJingleClip { }
    public enum BusylightVolume { }
}
