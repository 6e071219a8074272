/*
 * Wraps a single color as the only setting of this parameter.
 */
namespace Busylight
{
    class BusylightHubPulseParameter
    {
        public BusylightColor color { get; set; }
    }
}
