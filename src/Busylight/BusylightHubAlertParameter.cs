/*
 * Groups a color, a sound clip and a volume into one alert setting.
 */
namespace Busylight
{
    class BusylightHubAlertParameter
    {
        public BusylightColor color { get; set; }
        public BusylightSoundClip clip { get; set; }
        public BusylightVolume volume { get; set; }
    }
}
