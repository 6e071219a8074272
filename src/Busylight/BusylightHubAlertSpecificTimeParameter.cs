/*
 * Holds a byte repeat step count, from 0 to 255, alongside an alert's color, sound clip and
 * volume.
 */
namespace Busylight
{
    class BusylightHubAlertSpecificTimeParameter
    {
        public byte repeatsteps { get; set; }
        public BusylightColor color { get; set; }
        public BusylightSoundClip clip { get; set; }
        public BusylightVolume volume { get; set; }
    }
}
