namespace Setup
{
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set when another installer is already running; this one then shuts down.
        /// </summary>
        internal static bool _exit;

        /// <summary>
        /// Held for the life of the process, so a second installer finds it taken.
        /// </summary>
        private static Mutex _singleInstance;

        internal static void IgnoreMultipleInstance()
        {
            bool createdNew;
            _singleInstance = new Mutex(true, "DalveDexSetup", out createdNew);
            if (!createdNew)
            {
                _exit = true;
                Current.Shutdown();
            }
        }
    }
}
