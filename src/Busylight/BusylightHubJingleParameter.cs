/*
 * Groups a color, a jingle clip and a volume into one parameter set.
 */
namespace Busylight
{
    class BusylightHubJingleParameter
    {
        public BusylightColor color { get; set; }
        public BusylightJingleClip clip { get; set; }
        public BusylightVolume volume { get; set; }
    }
}
