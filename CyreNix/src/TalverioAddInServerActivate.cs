/*
 * Connects the add-in to Inventor when it is loaded. It stores the application object, reads the
 * user's settings and creates the sketch, BREP and transient-geometry object factories. It then
 * defines five buttons and routes each button's click to a handler method of this class. Next it
 * subscribes to three user-interface events. On the first load it also runs the ribbon-reset
 * handler itself.
 */
using Inventor;

namespace CyreNix
{
    public partial class TalverioAddInServer
    {
        /// <summary>
        /// Called by Inventor when it loads the add-in. The ribbon panel is built on the first load
        /// only; later loads get it through OnResetRibbonInterface.
        /// </summary>
        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            // This must be set first, because every later step in Activate reaches Inventor
            // through this field.
            m_inventorApp = addInSiteObject.Application;

            // read config data from registry
            readUserConfigFromRegistry();

            // The three factories are created anew on each activation and replace any that an
            // earlier activation left in the fields.
            m_sketchObjectFactory = new ObjectFactorySketch();
            m_BREPObjectFactory = new ObjectFactoryBREP();
            m_TransientObjectFactory = new ObjectFactoryTransientGeometry();

            // Define the buttons and connect their click handlers.
            ControlDefinitions controlDefinitions = m_inventorApp.CommandManager.ControlDefinitions;
            // The second argument is the internal name, which Inventor requires to be unique and
            // by which a definition can be found in ControlDefinitions. The first argument is the
            // caption the user sees.
            m_openChannelCmd = controlDefinitions.AddButtonDefinition("Open Channel", "privelor_open_channel");
            m_transmissionDoneCmd = controlDefinitions.AddButtonDefinition("Transmission Done", "privelor_transmission_done");
            m_closeChannelCmd = controlDefinitions.AddButtonDefinition("Close Channel", "privelor_close_channel");
            m_clearTransientGraphicsCmd = controlDefinitions.AddButtonDefinition("Clear Transient Graphics", "privelor_clear_transient_graphics");
            m_configPluginCmd = controlDefinitions.AddButtonDefinition("Configure", "privelor_config_plugin");
            // Each handler delegate is kept in a field rather than created inline, so the exact
            // instance that is subscribed below stays reachable from the class.
            m_openChannelCmd_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(enableTransmissionChannel);
            m_transmissionDoneCmd_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(decodeTransmission);
            m_closeChannelCmd_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(disableTransmissionChannel);
            m_clearTransientGraphicsCmd_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(clearTransientGraphics);
            m_configPluginCmd_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(configPlugin);
            // Subscribing only after all five delegates exist means that a click on any button
            // runs the one method its own delegate wraps.
            m_openChannelCmd.OnExecute += m_openChannelCmd_OnExecute_Delegate;
            m_transmissionDoneCmd.OnExecute += m_transmissionDoneCmd_OnExecute_Delegate;
            m_closeChannelCmd.OnExecute += m_closeChannelCmd_OnExecute_Delegate;
            m_clearTransientGraphicsCmd.OnExecute += m_clearTransientGraphicsCmd_OnExecute_Delegate;
            m_configPluginCmd.OnExecute += m_configPluginCmd_OnExecute_Delegate;

            // Connect the user interface events.
            m_userInterfaceEvents = m_inventorApp.UserInterfaceManager.UserInterfaceEvents;
            // The user-interface handlers are wrapped the same way. The ribbon-reset delegate
            // wraps the same method that is called directly below for the first load.
            UserInterfaceEventsSink_OnResetCommandBarsEventDelegate = new UserInterfaceEventsSink_OnResetCommandBarsEventHandler(UserInterfaceEvents_OnResetCommandBars);
            UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate = new UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(UserInterfaceEvents_OnEnvironmentChange);
            UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate = new UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(UserInterfaceEventsSink_OnResetRibbonInterface);
            m_userInterfaceEvents.OnResetCommandBars += UserInterfaceEventsSink_OnResetCommandBarsEventDelegate;
            m_userInterfaceEvents.OnEnvironmentChange += UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
            m_userInterfaceEvents.OnResetRibbonInterface += UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;

            // If firstTime is false, the panel is not built here.
            if (firstTime)
            {
                // The handler is given a null context, so it must work without one. It runs after
                // the buttons are defined and all events are connected, so the button fields it
                // may read are already set.
                UserInterfaceEventsSink_OnResetRibbonInterface(null);
            }
        }
    }
}
