/*
 * Holds five string fields of a command, each of which stays null until it is set.
 */
namespace Busylight
{
    class BusylightHubCommand
    {
        public string action { get; set; }
        public string sender { get; set; }
        public string eventtype { get; set; }
        public string eventname { get; set; }
        public string parameter { get; set; }

    }
}
