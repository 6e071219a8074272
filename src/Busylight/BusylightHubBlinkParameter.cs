/*
 * Holds a color plus on and off times, each one byte from 0 to 255.
 */
namespace Busylight
{
    class BusylightHubBlinkParameter
    {
        public BusylightColor color { get; set; }
        public byte ontime { get; set; }
        public byte offtime { get; set; }
    }
}
