using System;
using System.Runtime.InteropServices; //for .Net InteropServices
using System.Windows.Controls;

namespace COMPlugin // DO NOT CHANGE THE NAME SPACE!!!
{
    /// <summary>
    /// The plugin implementation class.
    /// </summary>
    [ComVisible(false)]
    public class ServerPlugin : PluginBase
    {
        /// <summary>
        /// Override this method to additionally initialize the plugin on host startup.
        /// This will be called BEFORE the UI is created and 'poked' into the host!
        /// </summary>
        protected override void OnHostReady(object sender, EventArgs e)
        {
            // Set before registration so that ExecFunction, which checks this flag, sees true once
            // commands can arrive.
            HostReady = true;
            TalverioInterface2019.RegisterSingleton();
        }

        /// <summary>
        /// Override this method to release any plugin objects that need to be destroyed before the plugin is unpoked.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Cleared before unregistering, so any command that still arrives during teardown
            // throws "Host not ready" instead of reaching the host.
            HostReady = false;
            TalverioInterface2019.UnregisterSingleton();
        }

        /// <summary>
        /// Override this method to specify a UI that should be displayed in the plugin-information dialog.
        /// </summary>
        /// <returns></returns>
        protected override UserControl createUserInterface()
        {
            return null;
        }

        /// <summary>
        /// Returning null means the plugin adds no menu.
        /// </summary>
        protected override Menu createUserMenu()
        {
            return null;
        }

        /// <summary>
        /// Shared by all instances; TalverioInterface2019 reads it to decide whether commands may
        /// run.
        /// </summary>
        public static bool HostReady { get; private set; }
    }
}
