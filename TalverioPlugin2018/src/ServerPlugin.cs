/*
 * Plugin with no user interface or menu. When the host becomes ready it sets the static HostReady
 * flag and registers the interface singleton; disposal clears the flag and unregisters it.
 */
using ISD.CAD.Data;
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace COMPlugin
{
    [ComVisible(false)]
    public class ServerPlugin : PluginBase
    {
        protected override void OnHostReady(object sender, EventArgs e)
        {
            HostReady = true;
            TalverioInterface2018.RegisterSingleton();
        }

        protected override void Dispose(bool disposing) 
        {
            HostReady = false;
            TalverioInterface2018.UnregisterSingleton();
        }

        protected override UserControl createUserInterface()
        {
            return null;
        }

        protected override Menu createUserMenu()
        {
            return null;
        }

        /// <summary>
        /// Static, so TalverioInterface2018.ExecFunction can check readiness without holding a
        /// plugin instance.
        /// </summary>
        public static bool HostReady { get; private set; }
    }
}
