using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using ISD.Plugin;

namespace COMPlugin
{
    /// <summary>
    /// Base for plugins the host loads through IPlugin; the metadata properties read attributes of
    /// this assembly, so they describe the concrete plugin only when it is built into the same
    /// assembly.
    /// </summary>
    [ComVisible(false)]
    public abstract class PluginBase : IPlugin, IDisposable
    {
        #region IPlugin Members

        /// <summary>
        /// Get the plugin's author.
        /// </summary>
        public string Author
        {
            get
            {
                // Get value from assembly attribute AssemblyCompanyAttribute.
                AssemblyCompanyAttribute company = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                // If the attribute is absent the cast gives null and this line throws a
                // NullReferenceException; the same holds for Description and Title.
                return company.Company;
            }
        }

        /// <summary>
        /// Gets the plugin's description.
        /// </summary>
        public string Description
        {
            get
            {
                // Get value from assembly attribute AssemblyDescriptionAttribute.
                AssemblyDescriptionAttribute description = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
                return description.Description;
            }
        }

        /// <summary>
        /// Gets the plugin's name.
        /// </summary>
        public string Name
        {
            get
            {
                // Get value from assembly attribute AssemblyTitleAttribute.
                AssemblyTitleAttribute title = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
                return title.Title;
            }
        }

        /// <summary>
        /// Get the plugin's version.
        /// </summary>
        public Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Gets the plugin's User Interface.
        /// </summary>
        public Control UserInterface
        {
            // Each read calls the factory again, so a caller that reads the property twice gets
            // two separate controls.
            get { return createUserInterface(); }
        }

        /// <summary>
        /// Gets the plugin's User Menu.
        /// </summary>
        public Menu UserMenu
        {
            get { return createUserMenu(); }
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        /// <param name="host">A reference to the plugin host.</param>
        public virtual void Initialize(IPluginHost host)
        {
            // Host must be set before the ready check, because OnHostReady may run at once and
            // overrides may rely on Host.
            Host = host;

            // If host provides a Ready-property and if host is already ready then call the ready handler directly
            PropertyInfo rdyInfo = host.GetType().GetProperty("Ready");
            if (rdyInfo != null)
            {
                // Throws if Ready is not a bool. Returning here keeps the handler from also being
                // attached and running a second time.
                if ((bool)rdyInfo.GetValue(host, null))
                {
                    OnHostReady(this, new EventArgs());
                    return;
                }

                // Host is not ready yet, then we just attach eventhandler to Ready event which then normally should be fired
                EventInfo readyEvent = host.GetType().GetEvent("ReadyEvent");
                // If the host has Ready but no ReadyEvent, GetEvent returns null and this line
                // throws.
                readyEvent.AddEventHandler(host, new EventHandler(OnHostReady));
            }
        }

        /// <summary>
        /// Release all resources.
        /// </summary>
        public void Dispose()
        {
            // Derived cleanup runs first, while Host is still set.
            Dispose(true);
            GC.SuppressFinalize(this);

            if (Host != null)
            {
                // In case of free is called but host is still alive, just remove the eventhandler we registrated above
                EventInfo readyEvent = Host.GetType().GetEvent("ReadyEvent");
                if (readyEvent != null)
                {
                    // Removing a handler that was never added, as in the already-ready path, has
                    // no effect, so this is harmless in either case.
                    readyEvent.RemoveEventHandler(Host, new EventHandler(OnHostReady));
                }

                // After this, Host is null and a second Dispose skips the event removal.
                Host = null;
            }
        }

        #endregion

        #region other members

        /// <summary>
        /// Releases the unmanaged resources used by the plugin and optionally release the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Create the plugin's user interface.
        /// </summary>
        /// <returns>The new user-interface Control.</returns>
        protected abstract UserControl createUserInterface();

        /// <summary>
        /// Create the plugin's user menu.
        /// </summary>
        /// <returns>The new user menu.</returns>
        protected abstract Menu createUserMenu();

        /// <summary>
        /// Gets the plugin's host component.
        /// </summary>
        internal IPluginHost Host
        {
            get;
            private set;
        }

        /// <summary>
        /// Called if host is ready, that means all host members etc. are initialized an can be used from plugin.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event argument.</param>
        protected virtual void OnHostReady(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
