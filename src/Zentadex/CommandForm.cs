/*
 * Listens on a window for WM_COPYDATA messages and unpacks the sender's SCopyData structure from
 * LParam. Its lpData string goes to BusylightManager. Every message, this one included, still
 * reaches the base handler.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zentadex
{
    // receives JSON commands from other programs as WM_COPYDATA messages
    class CommandForm : Form
    {
        private const int WM_COPYDATA = 0x004A;

        internal CommandForm()
        {
            Text = "Busylight HTTP";
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                var data = (SCopyData)Marshal.PtrToStructure(m.LParam, typeof(SCopyData));
                BusylightManager.BusylightManager.ExternalMessageReceived(data.lpData);
            }
            base.WndProc(ref m);
        }
    }
}
