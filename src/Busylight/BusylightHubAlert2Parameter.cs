/*
 * Holds the fields of an Alert2 command's JSON parameter: a color, a sound clip, a volume and a
 * byte count of repeat steps.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Busylight
{
    class BusylightHubAlert2Parameter
    {
        public byte repeatsteps { get; set; }
        public BusylightColor color { get; set; }
        public BusylightSoundClip clip { get; set; }
        public BusylightVolume volume { get; set; }

    }

}
