namespace Obrotro.MetaInstaller.Analytics
{
    /// <summary>
    /// The analytics session of this run of the installer.
    /// </summary>
    public static class Session
    {
        private static readonly object SyncRoot = new object();
        private static AnalyticsController _controller;

        /// <summary>
        /// Gets the controller that records this session's events (created on first use).
        /// </summary>
        public static AnalyticsController Controller
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_controller == null)
                    {
                        _controller = new AnalyticsController();
                    }

                    return _controller;
                }
            }
        }
    }
}
