namespace Busylight
{
    class BusylightHubPresenceResponse
    {
        /// <summary>
        /// Commanded action on USB
        /// </summary>
        public BusylightHubCommand mycommand { get; set; }

        /// <summary>
        /// Permanent running action on USB
        /// </summary>
        public BusylightHubCommand runningcommand { get; set; }

        /// <summary>
        /// Both commands start non-null, so callers can set their fields without null checks.
        /// </summary>
        internal BusylightHubPresenceResponse()
        {
            mycommand = new BusylightHubCommand();
            runningcommand = new BusylightHubCommand();
        }
    }
}
