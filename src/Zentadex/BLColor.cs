/*
 * Scales a 0–100 value to a byte; 50 gives 12750/100 = 127.
 */
using Busylight;

namespace Zentadex
{
    class BLColor
    {

        internal static byte corr(int blvalue)
        {
            return (byte)(blvalue * 255 / 100);
        }
    }
}
