/*
 * Hosts an Inventor add-in that polls a shared-memory channel for geometry commands and hands each
 * decoded command to one of three object factories. Settings live in properties, some with clamped
 * limits. They are read from and written to a per-user registry key, edited through a
 * configuration dialog, and copied onto the chosen factory before every command.
 * decodeTransmission reads one command id and picks a factory by command type and the configured
 * export type. It then decodes the payload and calls prepare, applies up-axis correction, calls
 * the create method, and finally calls cleanUp. UI event handlers place the configuration and
 * clear-graphics buttons in the part environment and enable the five buttons only while that
 * environment is active. Deactivate saves the settings and undoes the hookups.
 */
using Inventor;
using Microsoft.Win32;
using shmemwrapper;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace CyreNix
{

    /// <summary>
    /// This is the primary AddIn Server class that implements the ApplicationAddInServer interface 
    /// that all Inventor AddIns are required to implement. The communication between Inventor and
    /// the AddIn is via the methods on this interface.
    /// </summary>
    [Guid("EB157F29-472C-465F-BA86-DDA4ACCD5AE5")]
    public partial class TalverioAddInServer : ApplicationAddInServer
    {
        // Inventor application object.
        private Inventor.Application m_inventorApp;
        /// <summary>
        /// Kept so Deactivate can detach the three UI handlers from the same events object they
        /// were attached to.
        /// </summary>
        private UserInterfaceEvents m_userInterfaceEvents;
        /// <summary>
        /// Set by the ribbon-reset handler and kept so Deactivate can delete the panel from the
        /// Add-Ins tab.
        /// </summary>
        private RibbonPanel m_talverioRibbonPanel;
        /// <summary>
        /// The environment-change handler enables or disables all five of these button definitions
        /// together, and Deactivate detaches each one's OnExecute handler before clearing the
        /// reference.
        /// </summary>
        private ButtonDefinition m_openChannelCmd;
        private ButtonDefinition m_transmissionDoneCmd;
        private ButtonDefinition m_closeChannelCmd;
        private ButtonDefinition m_clearTransientGraphicsCmd;
        private ButtonDefinition m_configPluginCmd;

        #region Pluign Parameters
        // Config parameters
        public bool Config_useYAsUpAxis { get; set; } = false;
        public bool Config_lockSketchElements { get; set; } = true;
        /// <summary>
        /// Backing field for the target sketch name, which is copied into each factory's
        /// config_sketchName before every decoded command.
        /// </summary>
        private string m_config_sketchName = Constants.TALVERIO_SKETCH_NAME_DEFAULT;
        public string Config_sketchName {
            get => m_config_sketchName; 
            set => m_config_sketchName = value; }

        /// <summary>
        /// Decides which factory receives NEW_POINTS_8 commands in decodeTransmission.
        /// </summary>
        public ExportTypeEnum Config_pointcloudExportType { get; set; } = ExportTypeEnum.TemporaryModel;
        private uint m_maxSketchPointsForPointClouds = 1000;
        public uint Config_MaxSketchPointsForPointClouds {
            get => m_maxSketchPointsForPointClouds;
            // Every assignment, from the registry or the dialog, is forced into the range
            // 1..10000. For example, 0 becomes 1, 500 stays 500 and 20000 becomes 10000.
            set => m_maxSketchPointsForPointClouds = Math.Min(Math.Max(1, value), 10000);
        }
        /// <summary>
        /// Decides which factory receives NEW_QUAD_MESH_13 commands in decodeTransmission.
        /// </summary>
        public ExportTypeEnum Config_meshExportType { get; set; } = ExportTypeEnum.TemporaryModel;
        private uint m_maxFacesForMeshExport = 250;
        public uint Config_MaxFacesForMeshExport
        {
            get => m_maxFacesForMeshExport;
            // Clamped to 1..3000 on every assignment: 0 becomes 1 and 5000 becomes 3000.
            set => m_maxFacesForMeshExport = Math.Min(Math.Max(1, value), 3000);
        }
        #endregion Plugin Parameters

        #region Event delegates
        // Declare delegate for button click event.
        ButtonDefinitionSink_OnExecuteEventHandler m_openChannelCmd_OnExecute_Delegate = null;
        /// <summary>
        /// Delegates are held in fields so Deactivate can remove the same instances with -= from
        /// each button's OnExecute event.
        /// </summary>
        ButtonDefinitionSink_OnExecuteEventHandler m_transmissionDoneCmd_OnExecute_Delegate = null;
        ButtonDefinitionSink_OnExecuteEventHandler m_closeChannelCmd_OnExecute_Delegate = null;
        ButtonDefinitionSink_OnExecuteEventHandler m_clearTransientGraphicsCmd_OnExecute_Delegate = null;
        ButtonDefinitionSink_OnExecuteEventHandler m_configPluginCmd_OnExecute_Delegate = null;
        /// <summary>
        /// The UI event handler delegates are held for the same reason, so Deactivate can
        /// unsubscribe them from m_userInterfaceEvents.
        /// </summary>
        private UserInterfaceEventsSink_OnResetCommandBarsEventHandler UserInterfaceEventsSink_OnResetCommandBarsEventDelegate;
        private UserInterfaceEventsSink_OnEnvironmentChangeEventHandler UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
        private UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;
        #endregion Event delegates

        // Shared memory operator class
        private static SharedMemoryWrapper m_sharedMemoryWrapper = null;

        // Sketch
        private ObjectFactorySketch m_sketchObjectFactory;
        /// <summary>
        /// decodeTransmission picks one of the three factories per command through their common
        /// ObjectFactoryBaseClass interface. Deactivate drops all three references.
        /// </summary>
        private ObjectFactoryBREP m_BREPObjectFactory;
        private ObjectFactoryTransientGeometry m_TransientObjectFactory;

        #region Configuration

        /// <summary>
        /// Only clears references; no Inventor objects are created or touched here.
        /// </summary>
        public TalverioAddInServer()
        {
            m_inventorApp = null;
            m_userInterfaceEvents = null;
            m_openChannelCmd = null;
            m_transmissionDoneCmd = null;
            m_closeChannelCmd = null;
            m_clearTransientGraphicsCmd = null;
            m_configPluginCmd = null;
        }




        #endregion

        #region ApplicationAddInServer Members

        /// <summary>
        /// Teardown runs in a fixed order: save settings, detach UI events, close the shared-memory
        /// channel, detach button handlers, drop the factories, delete the ribbon panel, release
        /// the application and force a collection. The settings are saved first, so they reach the
        /// registry even if a later step throws. Any exception jumps straight to the message box
        /// and skips every step after it.
        /// </summary>
        public void Deactivate()
        {
            // This method is called by Inventor when the AddIn is unloaded.
            // The AddIn will be unloaded either manually by the user or
            // when the Inventor session is terminated
            try
            {
                // store config data to registry
                saveUserConfigToRegistry();

                // Disconnect event delegates.
                m_userInterfaceEvents.OnResetCommandBars -= UserInterfaceEventsSink_OnResetCommandBarsEventDelegate;
                m_userInterfaceEvents.OnEnvironmentChange -= UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
                m_userInterfaceEvents.OnResetRibbonInterface -= UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;
                // After the handlers are removed, the delegate fields and the events reference are
                // cleared so nothing keeps the UI events object alive.
                UserInterfaceEventsSink_OnResetCommandBarsEventDelegate = null;
                UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate = null;
                UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate = null;
                m_userInterfaceEvents = null;

                // Passing null is acceptable because the context is not read. The call closes the
                // channel and drops the static wrapper, and does nothing when no channel is open.
                disableTransmissionChannel(null);

                // Disconnect event delegates.
                m_openChannelCmd.OnExecute -= m_openChannelCmd_OnExecute_Delegate;
                m_transmissionDoneCmd.OnExecute -= m_transmissionDoneCmd_OnExecute_Delegate;
                m_closeChannelCmd.OnExecute -= m_closeChannelCmd_OnExecute_Delegate;
                m_clearTransientGraphicsCmd.OnExecute -= m_clearTransientGraphicsCmd_OnExecute_Delegate;
                m_configPluginCmd.OnExecute -= m_configPluginCmd_OnExecute_Delegate;
                m_openChannelCmd = null;
                m_transmissionDoneCmd = null;
                m_closeChannelCmd = null;
                m_clearTransientGraphicsCmd = null;
                m_configPluginCmd = null;

                // The factories are dropped after the channel is closed, so no further command can
                // reach them through decodeTransmission.
                m_sketchObjectFactory = null;
                m_BREPObjectFactory = null;
                m_TransientObjectFactory = null;

                // Remove ribbon entry points.
                if (m_talverioRibbonPanel != null)
                {
                    // The panel is removed from the Part ribbon and the field is cleared, so a
                    // second pass through this block skips it.
                    m_talverioRibbonPanel.Delete();
                    m_talverioRibbonPanel = null;
                }

                // Release references.
                Marshal.ReleaseComObject(m_inventorApp);
                // ReleaseComObject has just dropped this wrapper's reference to the Inventor
                // application. The field is cleared so no later code uses the released object.
                m_inventorApp = null;

                // Force garbage collection.
                System.GC.WaitForPendingFinalizers();
                // Waiting for finalizers and then collecting lets remaining COM wrappers held by
                // now-unreferenced objects release their references before Inventor unloads the
                // add-in.
                System.GC.Collect();
            }
            catch (Exception e)
            { MessageBox.Show(e.ToString()); }
        }

        // read plugin config from registry
        private void readUserConfigFromRegistry()
        {
            // When the key does not exist OpenSubKey returns null, and every setting keeps its
            // current value. Otherwise each value is read with the same default the properties
            // start with.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(Constants.TALVERIO_REGISTRY_KEY, true);
            if (registryKey != null)
            {
                // Booleans are stored as DWORDs. Only 1 counts as true, so a stored 2 reads as
                // false for the Y-up flag and also as false for locking.
                this.Config_useYAsUpAxis = (1 == (int)registryKey.GetValue("UseYAsUpAxis", 0));
                this.Config_lockSketchElements = (1 == (int)registryKey.GetValue("LockAllSketchElements", 1));
                // The value must be a string for this cast. Any name read here, including an empty
                // one, is assigned as is.
                string sketchName = (string)registryKey.GetValue("SketchName", Constants.TALVERIO_SKETCH_NAME_DEFAULT);
                this.Config_sketchName = sketchName;
                // Codes 0, 1 and 2 map to SketchModel, ObjectModel and TemporaryModel, the same
                // codes saveUserConfigToRegistry writes. Any other code, such as 7, falls back to
                // TemporaryModel.
                int pcExpType = (int)registryKey.GetValue("PointCloudExportType", 2);
                switch (pcExpType)
                {
                    case 0:
                        this.Config_pointcloudExportType = ExportTypeEnum.SketchModel;
                        break;
                    case 1:
                        this.Config_pointcloudExportType = ExportTypeEnum.ObjectModel;
                        break;
                    case 2:
                        this.Config_pointcloudExportType = ExportTypeEnum.TemporaryModel;
                        break;
                    default:
                        this.Config_pointcloudExportType = ExportTypeEnum.TemporaryModel;
                        break;
                }
                int pcExpMaxPoints = (int)registryKey.GetValue("PointCloudExportMaxPoints", 1000);
                // Assigning through the property clamps the number. 50000 becomes 10000, and a
                // stored -5 wraps to 4294967291 in the unchecked uint cast and is then clamped to
                // 10000.
                this.Config_MaxSketchPointsForPointClouds = (uint)pcExpMaxPoints;
                // Mesh export codes use the same 0/1/2 mapping and TemporaryModel fallback as the
                // point-cloud type.
                int meshExpType = (int)registryKey.GetValue("MeshExportType", 2);
                switch (meshExpType)
                {
                    case 0:
                        this.Config_meshExportType = ExportTypeEnum.SketchModel;
                        break;
                    case 1:
                        this.Config_meshExportType = ExportTypeEnum.ObjectModel;
                        break;
                    case 2:
                        this.Config_meshExportType = ExportTypeEnum.TemporaryModel;
                        break;
                    default:
                        this.Config_meshExportType = ExportTypeEnum.TemporaryModel;
                        break;
                }
                int meshExpMaxFaces = (int)registryKey.GetValue("MeshExportMaxFaces", 250);
                // The same wrap-then-clamp applies with an upper limit of 3000. A stored -1
                // becomes 4294967295, which is then clamped to 3000.
                this.Config_MaxFacesForMeshExport = (uint)meshExpMaxFaces;
                // Closing releases the registry handle once all values have been read.
                registryKey.Close();
            }
        }

        // store plugin config to registry
        private void saveUserConfigToRegistry()
        {
            // Opens the key for writing and creates it when missing. If neither call yields a key,
            // nothing is saved.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(Constants.TALVERIO_REGISTRY_KEY, true);
            if (registryKey == null)
            {
                registryKey = Registry.CurrentUser.CreateSubKey(Constants.TALVERIO_REGISTRY_KEY, true);
            }
            if (registryKey != null)
            {
                // Booleans are written as 1 or 0 DWORDs, the form readUserConfigFromRegistry
                // compares against 1.
                registryKey.SetValue("UseYAsUpAxis", this.Config_useYAsUpAxis ? 1 : 0);
                registryKey.SetValue("LockAllSketchElements", this.Config_lockSketchElements ? 1 : 0);
                registryKey.SetValue("SketchName", this.Config_sketchName);
                // Export types are written with the same numeric codes the reader maps back, so a
                // value survives a save and load unchanged.
                switch(Config_pointcloudExportType)
                {
                    case ExportTypeEnum.SketchModel:
                        registryKey.SetValue("PointCloudExportType", 0);
                        break;
                    case ExportTypeEnum.ObjectModel:
                        registryKey.SetValue("PointCloudExportType", 1);
                        break;
                    case ExportTypeEnum.TemporaryModel:
                        registryKey.SetValue("PointCloudExportType", 2);
                        break;
                }
                // The clamped count is at most 10000, so casting it to int for a DWORD value never
                // changes it.
                registryKey.SetValue("PointCloudExportMaxPoints", (int)this.Config_MaxSketchPointsForPointClouds);
                switch (Config_meshExportType)
                {
                    case ExportTypeEnum.SketchModel:
                        registryKey.SetValue("MeshExportType", 0);
                        break;
                    case ExportTypeEnum.ObjectModel:
                        registryKey.SetValue("MeshExportType", 1);
                        break;
                    case ExportTypeEnum.TemporaryModel:
                        registryKey.SetValue("MeshExportType", 2);
                        break;
                }
                // The face limit is at most 3000, so the int cast keeps the value intact.
                registryKey.SetValue("MeshExportMaxFaces", (int)this.Config_MaxFacesForMeshExport);
                registryKey.Close();
            }
        }

        #endregion


        /// <summary>
        /// Has an empty body and only satisfies the ApplicationAddInServer interface; commands go
        /// through the button definitions instead.
        /// </summary>
        public void ExecuteCommand(int commandID)
        {
            // Note:this method is now obsolete, you should use the 
            // ControlDefinition functionality for implementing commands.
        }

        /// <summary>
        /// Returning null means the add-in exposes no automation object to other programs.
        /// </summary>
        public object Automation
        {
            // This property is provided to allow the AddIn to expose an API 
            // of its own to other programs. Typically, this  would be done by
            // implementing the AddIn's API interface in a class and returning 
            // that class object through this property.

            get
            {
                return null;
            }
        }

        #region UI events.

        // Event to run callback when command bars are loaded (once per environment type:
        // sketch, part, assembly, etc)
        private void UserInterfaceEvents_OnResetCommandBars(ObjectsEnumerator commandBars, NameValueMap context)
        {
            // Searches the supplied command bars for the one named PMxPartFeatureCmdBar and
            // inserts the configuration and clear buttons into it. The break stops after the first
            // match, and bars with other names are left alone.
            try
            {
                foreach(var commandBar in commandBars)
                {
                    // Each enumerated item is cast to CommandBar. A failed cast or COM call is
                    // caught below and reported in a message box instead of propagating back to
                    // Inventor.
                    CommandBar cb = (CommandBar)commandBar;
                    if (cb.InternalName == "PMxPartFeatureCmdBar")
                    {
                        // Add a button to the task toolbar that is available under the tab menu of the Part
                        cb.Controls.AddButton(m_configPluginCmd, 0);
                        cb.Controls.AddButton(m_clearTransientGraphicsCmd, 0);
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        // Event to run callback when environment changes
        private void UserInterfaceEvents_OnEnvironmentChange(
            Inventor.Environment environment, 
            EnvironmentStateEnum environmentState, 
            EventTimingEnum beforeOrAfter, 
            NameValueMap context, 
            out HandlingCodeEnum handlingCode)
        {
            // Only the part environment is handled. Activating or resuming it enables all five
            // buttons, and deactivating or terminating it disables them. Other states and
            // environments leave the buttons as they are.
            try
            {
                if (environment.InternalName == "PMxPartEnvironment")
                {
                    if (environmentState == EnvironmentStateEnum.kActivateEnvironmentState || environmentState == EnvironmentStateEnum.kResumeEnvironmentState)
                    {
                        m_openChannelCmd.Enabled = true;
                        m_transmissionDoneCmd.Enabled = true;
                        m_closeChannelCmd.Enabled = true;
                        m_clearTransientGraphicsCmd.Enabled = true;
                        m_configPluginCmd.Enabled = true;
                    }
                    if(environmentState == EnvironmentStateEnum.kTerminateEnvironmentState || environmentState == EnvironmentStateEnum.kDeactivateEnvironmentState)
                    {
                        m_openChannelCmd.Enabled = false;
                        m_transmissionDoneCmd.Enabled = false;
                        m_closeChannelCmd.Enabled = false;
                        m_clearTransientGraphicsCmd.Enabled = false;
                        m_configPluginCmd.Enabled = false;
                    }
                }
            }
            catch (Exception e)
            { MessageBox.Show(e.ToString()); }
            // Assigned after the try/catch so the out parameter is set on every path, including
            // when a button access throws.
            handlingCode = HandlingCodeEnum.kEventHandled;
        }

        // Event to run callback when ribbon interface is loaded
        private void UserInterfaceEventsSink_OnResetRibbonInterface(NameValueMap context)
        {
            // Adds a Talverio panel to the Add-Ins tab of the Part ribbon, places the
            // configuration and clear buttons on it, and keeps the panel for Deactivate. If a
            // lookup or the Add call throws, the message box reports it and the field keeps its
            // previous value.
            try
            {
                // Add a new panel under the Add-Ins tab (id_AddInsTab) in the PART ENVIRONMENT (Ribbon("Part")).
                Ribbon toolsRibbon = m_inventorApp.UserInterfaceManager.Ribbons["Part"];
                RibbonTab toolsTab = toolsRibbon.RibbonTabs["id_AddInsTab"];
                // The Add arguments are the panel's display name, internal name and client id.
                m_talverioRibbonPanel = toolsTab.RibbonPanels.Add("Talverio", "privelor_internal_ribbon", "{3A9FDACB-8FD4-4537-B9C1-CFCD4071B66F}");
                // Add the buttons to the panel.
                m_talverioRibbonPanel.CommandControls.AddButton(m_configPluginCmd, true, true);
                m_talverioRibbonPanel.CommandControls.AddButton(m_clearTransientGraphicsCmd, true, true);
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        #endregion UI events

        #region shared memory communication command handlers.
        /// <summary>
        /// The wrapper is static, so every instance of this class shares one channel. It is created
        /// on first use, and enableSharedMemoryAccess runs on every call, even when the wrapper
        /// already exists.
        /// </summary>
        public void enableTransmissionChannel(NameValueMap context)
        {
            if (m_sharedMemoryWrapper == null)
            {
                m_sharedMemoryWrapper = new SharedMemoryWrapper();
            }
            m_sharedMemoryWrapper.enableSharedMemoryAccess();
        }

        /// <summary>
        /// Closing the channel also drops the wrapper. decodeTransmission then returns at once
        /// until the channel is enabled again, and the next enable builds a fresh wrapper.
        /// </summary>
        public void disableTransmissionChannel(NameValueMap context)
        {
            if (m_sharedMemoryWrapper != null)
            {
                m_sharedMemoryWrapper.disableSharedMemoryAccess();
                m_sharedMemoryWrapper = null;
            }
        }

        /// <summary>
        /// Handles at most one command per call. Without an open channel it returns immediately.
        /// </summary>
        public void decodeTransmission(NameValueMap context)
        {

            if (m_sharedMemoryWrapper == null)
            {
                return;
            }
            // When the returned id equals INVALID_INVALID_0 nothing further happens: no factory is
            // touched, nothing is decoded and the view is not refreshed.
            int cmdID = m_sharedMemoryWrapper.test_messageLoop();
            if (cmdID != (int)PROTO_CMD_DATA_NAMES.INVALID_INVALID_0)
            {
                // select object factory to use depending on command ID and configured export type
                ObjectFactoryBaseClass objectFactory=m_sketchObjectFactory;
                // The sketch factory is both the initial choice and the choice for curve and point
                // ids. Any id not matched by these tests, such as CLEAR_POINTS_18, also leaves the
                // sketch factory selected.
                if (cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_LINE_4 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_PLINE_5 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_CIRCLE_6 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_POINT_7 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_ARC_15)
                {
                    objectFactory = m_sketchObjectFactory;
                }
                // Solid-shape ids always go to the BREP factory, whatever the export settings say.
                if (cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_POLYGON_9 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_SPHERE_10 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_BOX_11 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_CYLINDER_12 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_FLEX_TUBE_14 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_BEND_16 || cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_EXTRUSION_17)
                {
                    objectFactory = m_BREPObjectFactory;
                }
                // Point clouds follow the point-cloud export type: SketchModel selects the sketch
                // factory, ObjectModel the BREP factory and TemporaryModel the transient factory.
                // A value outside these three keeps the sketch factory.
                if (cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_POINTS_8)
                {
                    if(this.Config_pointcloudExportType==ExportTypeEnum.SketchModel)
                    {
                        objectFactory = m_sketchObjectFactory;
                    }
                    else if(this.Config_pointcloudExportType==ExportTypeEnum.ObjectModel)
                    {
                        objectFactory = m_BREPObjectFactory;
                    }
                    else if(this.Config_pointcloudExportType==ExportTypeEnum.TemporaryModel)
                    {
                        objectFactory = m_TransientObjectFactory;
                    }
                }
                // Quad meshes use the same mapping, but driven by the mesh export type.
                if (cmdID == (int)PROTO_CMD_DATA_NAMES.NEW_QUAD_MESH_13)
                {
                    if (this.Config_meshExportType == ExportTypeEnum.SketchModel)
                    {
                        objectFactory = m_sketchObjectFactory;
                    }
                    else if (this.Config_meshExportType == ExportTypeEnum.ObjectModel)
                    {
                        objectFactory = m_BREPObjectFactory;
                    }
                    else if (this.Config_meshExportType == ExportTypeEnum.TemporaryModel)
                    {
                        objectFactory = m_TransientObjectFactory;
                    }
                }

                // set plugin config settings for object factory
                objectFactory.config_lockSketchElements = this.Config_lockSketchElements;
                // Settings are copied onto the chosen factory for every command. A change made in
                // the configuration dialog therefore reaches the next command without rebuilding
                // any factory.
                objectFactory.config_sketchName = this.Config_sketchName;
                objectFactory.config_pointCloudExportNrOfMaxPoints = this.Config_MaxSketchPointsForPointClouds;
                objectFactory.config_meshExportNrOfMaxFaces = this.Config_MaxFacesForMeshExport;

                // get and decode messages based on command ID
                switch (cmdID)
                {
                    // Every case follows the same order. First it decodes into local buffers. Only
                    // if decoding succeeds does it call prepare. Only if prepare succeeds does it
                    // apply up-axis correction and create. cleanUp runs whenever decoding
                    // succeeded, and the command pipeline is cleared on both the success and the
                    // failure path.
                    case (int)PROTO_CMD_DATA_NAMES.NEW_LINE_4:
                        {
                            double[] start_pt = new double[3];
                            double[] end_pt = new double[3];
                            // These three-element buffers are passed without ref, so the decoder
                            // fills them in place.
                            if (m_sharedMemoryWrapper.decode3DLine(start_pt, end_pt))
                            {
                                // When prepare returns false no geometry is created, but cleanUp
                                // below still runs for this factory.
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref start_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref end_pt, this.Config_useYAsUpAxis);

                                    objectFactory.createLine(start_pt, end_pt);
                                }
                                objectFactory.cleanUp();
                            }
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_PLINE_5:
                        {
                            // Passed by ref so the decoder can replace this placeholder with an
                            // array sized to the received polyline. The array length then
                            // determines the point count.
                            double[] polyline = new double[3];
                            if (m_sharedMemoryWrapper.decode3DPolyline(ref polyline))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // Three doubles make one point: 15 doubles give 5 points, and
                                    // integer division drops any remainder, so 16 doubles also
                                    // give 5 points.
                                    UInt32 nrOfPoints = (UInt32)polyline.Length / 3;

                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3DArray(nrOfPoints, ref polyline, this.Config_useYAsUpAxis);

                                    objectFactory.createPolyLine(nrOfPoints, polyline);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_CIRCLE_6:
                        {
                            double[] first_pt = new double[3];
                            double[] second_pt = new double[3];
                            double[] third_pt = new double[3];
                            // A circle arrives as three points. Each is corrected separately with
                            // the same up-axis setting before creation.
                            if (m_sharedMemoryWrapper.decode3DCircle(first_pt, second_pt, third_pt))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref first_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref second_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref third_pt, this.Config_useYAsUpAxis);

                                    objectFactory.createCircle(first_pt, second_pt, third_pt);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_POINT_7:
                        {
                            double[] pt = new double[3];
                            // The single point is corrected in place and then created.
                            if (m_sharedMemoryWrapper.decode3DPoint(pt))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref pt, this.Config_useYAsUpAxis);

                                    objectFactory.createPoint(pt);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_POINTS_8:
                        {
                            double[] points_array = new double[3];
                            // Uses the same variable-length pattern as the polyline. The received
                            // count is passed on as is, and the configured maximum reaches the
                            // factory separately through config_pointCloudExportNrOfMaxPoints.
                            if (m_sharedMemoryWrapper.decode3DPoints(ref points_array))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    UInt32 nrOfPoints = (UInt32)points_array.Length / 3;

                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3DArray(nrOfPoints, ref points_array, this.Config_useYAsUpAxis);

                                    objectFactory.createPoints(nrOfPoints, points_array);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_POLYGON_9:
                        {
                            // A one-element placeholder that the decoder can replace by ref with
                            // the full polygon coordinate list.
                            double[] polygon = new double[1];
                            if (m_sharedMemoryWrapper.decode3DPolygon(ref polygon))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    UInt32 nrOfPoints = (UInt32)polygon.Length / 3;

                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3DArray(nrOfPoints, ref polygon, this.Config_useYAsUpAxis);

                                    objectFactory.createPolygon(nrOfPoints, polygon);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_SPHERE_10:
                        {
                            double[] center_pt = new double[3];
                            double radius_val = 1.0;
                            // Passing the radius by ref lets the decoder overwrite the 1.0 start
                            // value.
                            if (m_sharedMemoryWrapper.decode3DSphere(center_pt, ref radius_val))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref center_pt, this.Config_useYAsUpAxis);
                                    // Scalars such as the radius go through correctDouble, which
                                    // takes no up-axis flag. Only points and direction vectors
                                    // receive the axis setting.
                                    ObjectFactoryHelper.correctDouble(ref radius_val);

                                    objectFactory.create3DSphere(center_pt, radius_val);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_BOX_11:
                        {
                            double[] origin_pt = new double[3];
                            double[] x_axis_dir = { 1.0, 0.0, 0.0 };
                            double[] y_axis_dir = { 1.0, 0.0, 0.0 };
                            double[] z_axis_dir = { 1.0, 0.0, 0.0 };
                            // The origin and all three direction vectors pass through the same
                            // up-axis correction as points, so positions and directions end up in
                            // one frame.
                            if (m_sharedMemoryWrapper.decode3DBox(origin_pt, x_axis_dir, y_axis_dir, z_axis_dir))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref origin_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref x_axis_dir, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref y_axis_dir, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref z_axis_dir, this.Config_useYAsUpAxis);

                                    objectFactory.create3DBox(origin_pt, x_axis_dir, y_axis_dir, z_axis_dir);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_CYLINDER_12:
                        {
                            double[] start_pt = new double[3];
                            double[] end_pt = { 1.0, 0.0, 0.0 };
                            double radius_val = 1.0;
                            // A cylinder is given by its start and end points plus a radius. The
                            // two points are axis-corrected and the radius goes through
                            // correctDouble.
                            if (m_sharedMemoryWrapper.decode3DCylinder(start_pt, end_pt, ref radius_val))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3D(ref start_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref end_pt, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctDouble(ref radius_val);

                                    objectFactory.create3DCylinder(start_pt, end_pt, radius_val);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_QUAD_MESH_13:
                        {
                            double[] points = new double[1];
                            UInt32[] faces = new UInt32[1];
                            // Both arrays come back resized. Points hold x, y, z per vertex and
                            // faces hold four indices per quad, so 24 doubles give 8 vertices and
                            // 12 indices give 3 faces.
                            if (m_sharedMemoryWrapper.decode3DQuadMesh(ref points, ref faces))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    UInt32 nrOfPoints = (UInt32)points.Length / 3;
                                    UInt32 nrOfFaces = (UInt32)faces.Length / 4;

                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3DArray(nrOfPoints, ref points, this.Config_useYAsUpAxis);

                                    // Only vertex coordinates are corrected. The face indices
                                    // refer to vertices by position, so they are passed through
                                    // unchanged.
                                    objectFactory.create3DQuadMesh(nrOfPoints, points, nrOfFaces, faces);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_FLEX_TUBE_14:
                        {
                            double[] points = new double[1];
                            double radius = 1.0;
                            // The tube path arrives as a flat x, y, z list with a single radius.
                            // Both are corrected before creation.
                            if (m_sharedMemoryWrapper.decode3DFlexTube(ref points, ref radius))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    UInt32 nrOfPoints = (UInt32)points.Length / 3;

                                    // correct up axis if requried
                                    ObjectFactoryHelper.correctPoint3DArray(nrOfPoints, ref points, this.Config_useYAsUpAxis);
                                    // fix radius, if required
                                    ObjectFactoryHelper.correctDouble(ref radius);

                                    objectFactory.create3DFlexTube(nrOfPoints, points, radius);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_ARC_15:
                        {
                            double[] startPoint = new double[3];
                            double[] midPoint = { 1.0, 0.0, 0.0 };
                            double[] endPoint = { 1.0, 0.0, 0.0 };
                            // An arc is given by start, middle and end points, each corrected with
                            // the up-axis setting.
                            if(m_sharedMemoryWrapper.decode3DArc(startPoint, midPoint, endPoint))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    ObjectFactoryHelper.correctPoint3D(ref startPoint, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref midPoint, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref endPoint, this.Config_useYAsUpAxis);

                                    objectFactory.create3DARC(startPoint, midPoint, endPoint);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_BEND_16:
                        {
                            double[] startPoint = new double[3];
                            double[] midPoint = { 1.0, 0.0, 0.0 };
                            double[] endPoint = { 1.0, 0.0, 0.0 };
                            double[] bendAxis = { -1.0, 0.0, 0.0 };
                            double radius = 1.0;
                            // A bend adds an axis vector and a radius to the three arc points. The
                            // axis is corrected like a point, and the radius through
                            // correctDouble.
                            if (m_sharedMemoryWrapper.decode3DBend(startPoint, midPoint, endPoint, bendAxis, ref radius))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    ObjectFactoryHelper.correctPoint3D(ref startPoint, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref midPoint, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref endPoint, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref bendAxis, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctDouble(ref radius); 

                                    objectFactory.create3DBend(startPoint,midPoint,endPoint,bendAxis,radius);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    case (int)PROTO_CMD_DATA_NAMES.NEW_EXTRUSION_17:
                        {
                            double[] profilePointArray = new double[1];
                            double[] startPosition = new double[3];
                            double[] axisDirX = { 1.0, 0.0, 0.0 };
                            double[] axisDirY = { 0.0, 1.0, 0.0 };
                            double[] axisDirZ = { 0.0, 0.0, 1.0 };
                            double length=1.0;
                            // The profile is a flat list of x, y pairs. correctPoint2DArray
                            // receives no up-axis flag, so the axis setting enters the extrusion
                            // only through the corrected start position and the three axis
                            // directions.
                            if(m_sharedMemoryWrapper.decode3DExtrusionBody(ref profilePointArray, ref length, startPosition, axisDirX, axisDirY, axisDirZ))
                            {
                                if (objectFactory.prepare(ref m_inventorApp))
                                {
                                    ObjectFactoryHelper.correctPoint2DArray(ref profilePointArray);
                                    ObjectFactoryHelper.correctPoint3D(ref startPosition, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref axisDirX, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref axisDirY, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctPoint3D(ref axisDirZ, this.Config_useYAsUpAxis);
                                    ObjectFactoryHelper.correctDouble(ref length);
                                    // Two doubles make one profile point: 10 doubles give 5
                                    // points.
                                    UInt32 nrOfprofilePoints = (UInt32)profilePointArray.Length / 2;
                                    objectFactory.createTranslationBody(nrOfprofilePoints, profilePointArray, length, startPosition, axisDirX, axisDirY, axisDirZ);
                                }
                                objectFactory.cleanUp();
                            }
                            // clear pipe
                            m_sharedMemoryWrapper.clear_command_pipeline();
                        }
                        break;
                    // CLEAR_POINTS_18 falls through to default. Neither it nor an unknown id is
                    // decoded; the pipeline is cleared and the active view is still refreshed
                    // afterwards.
                    case (int)PROTO_CMD_DATA_NAMES.CLEAR_POINTS_18:// discard command and clear pipe
                    default: // Unknown command ID
                        // clear pipe
                        m_sharedMemoryWrapper.clear_command_pipeline();
                        break;
                }
                // refresh view after modification
                m_inventorApp.ActiveView.Update();
            }
        }

        /// <summary>
        /// Deletes the add-in's named client graphics collection from the active part or assembly
        /// and refreshes the view. With no application, no active document or any other document
        /// type, it returns without changing anything.
        /// </summary>
        private void clearTransientGraphics(NameValueMap context)
        {
            if (m_inventorApp == null)
                return;
            // get active document
            Document doc = m_inventorApp.ActiveDocument;
            if (doc == null)
                return;
            // check for document type
            Type documentType = null;
            if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                documentType = typeof(PartDocument);
            }
            else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                documentType = typeof(AssemblyDocument);
            }
            else
            {
                return;
            }
            // PartDocument and AssemblyDocument each expose ComponentDefinition. Reading it by
            // reflection through the chosen type lets one code path serve both document types.
            ComponentDefinition compDef = (ComponentDefinition)documentType.GetProperty("ComponentDefinition").GetValue(doc, null);
            try
            {
                // The collection is looked up by name. If the lookup or Delete throws, the
                // exception is ignored and the view is still updated.
                compDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME].Delete();
            }
            catch
            {
                // do nothing
            }
            m_inventorApp.ActiveView.Update();
        }
        #endregion shared memory communication command handlers.


        #region configuration command handler.
        /// <summary>
        /// Shows the settings dialog seeded with the current values and copies the results back
        /// only when ShowDialog returns true. New values take effect with the next decoded command,
        /// and Deactivate writes them to the registry.
        /// </summary>
        private void configPlugin(NameValueMap context)
        {
            ObservableCollection<string> sketchList = new ObservableCollection<string>();
            // Only a part document contributes 3D sketch names to the list; assemblies and other
            // documents add none.
            Document doc = m_inventorApp.ActiveDocument;
            if (doc != null)
            { 
                if(doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    PartDocument singlePartDoc = doc as PartDocument;
                    if (singlePartDoc != null)
                    {
                        foreach (Inventor.Sketch3D sk in singlePartDoc.ComponentDefinition.Sketches3D)
                        {
                            sketchList.Add(sk.Name);
                        }
                    }
                }
            }
            // With no 3D sketches found, the list holds just the configured name, so the dialog
            // still has its current selection to show. For example, a part without 3D sketches
            // gives a one-entry list.
            if(sketchList.Count == 0)
            {
                sketchList.Add(this.Config_sketchName);
            }
            // create dialog object
            PluginConfigUserControl dlgObj = new PluginConfigUserControl();
            // init dialog object with config parameter
            dlgObj.Config_SelectedSketchName = this.Config_sketchName;
            dlgObj.Config_SketchNameList = sketchList;
            dlgObj.Config_UseYAsUpVector = this.Config_useYAsUpAxis;
            dlgObj.Config_LockSketchElements = this.Config_lockSketchElements;
            dlgObj.Config_pointcloudExportType = this.Config_pointcloudExportType;
            dlgObj.Config_MaxNrOfPoints = this.Config_MaxSketchPointsForPointClouds;
            dlgObj.Config_meshExportType = this.Config_meshExportType;
            dlgObj.Config_MaxNrOfFaces = this.Config_MaxFacesForMeshExport;


            // Show dialog and check result
            if (dlgObj.ShowDialog()==true)
            {
                this.Config_lockSketchElements = dlgObj.Config_LockSketchElements;
                this.Config_useYAsUpAxis = dlgObj.Config_UseYAsUpVector;
                string sketchNameFromDlg = dlgObj.Config_SelectedSketchName;
                // Null, empty or whitespace-only names fall back to the default sketch name, so
                // the dialog can never store a blank name.
                if (string.IsNullOrEmpty(sketchNameFromDlg) || string.IsNullOrWhiteSpace(sketchNameFromDlg))
                {
                    this.Config_sketchName = Constants.TALVERIO_SKETCH_NAME_DEFAULT;
                }
                else
                {
                    this.Config_sketchName = sketchNameFromDlg;
                }
                this.Config_pointcloudExportType = dlgObj.Config_pointcloudExportType;
                // Dialog counts pass through the clamping setters: 0 points becomes 1, and 12000
                // points becomes 10000.
                this.Config_MaxSketchPointsForPointClouds = dlgObj.Config_MaxNrOfPoints;
                this.Config_meshExportType = dlgObj.Config_meshExportType;
                // The face limit is clamped in the same way, so 4000 faces becomes 3000.
                this.Config_MaxFacesForMeshExport = dlgObj.Config_MaxNrOfFaces;
            }
            // no else part required here
        }
        #endregion configuration command handler.
    }
}
