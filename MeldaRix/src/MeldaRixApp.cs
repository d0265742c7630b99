/*
 * Connects Revit to a shared-memory message channel and builds geometry in the active document
 * from each message it reads. OnStartup registers a point cloud engine, adds an On/Off radio group
 * to the ribbon with Off selected, and prepares the idle handler without subscribing it. Both
 * buttons run one command, which calls Toggle: On creates and enables the wrapper and subscribes
 * OnIdle, and Off disables it, drops it and unsubscribes. While on, each idle call reads one
 * command id, decodes its payload and hands it to an ObjectFactory. A failed decode or an unknown
 * id clears the command pipeline instead.
 */
using System;
using System.Reflection;
using System.IO;
using Autodesk.Revit.UI;
using shmemwrapper;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.PointClouds;

namespace PRIVELOR
 {
	public class MeldaRixApp : IExternalApplication
	{
		/// <summary>
		/// Set in OnStartup so the command class, which Revit creates on its own, can reach this
		/// instance through Toggle.
		/// </summary>
		internal static MeldaRixApp m_thisApp = null;
		/// <summary>
		/// Null means receiving is off. OnIdle calls it without a null check, because Toggle
		/// subscribes the handler only right after creating it.
		/// </summary>
		private SharedMemoryWrapper m_sharedMemoryWrapper = null;
		/// <summary>
		/// One engine is both registered and passed to createPoints, so point messages reach the
		/// registered engine.
		/// </summary>
		private PointCloudEngine m_engine = null;
		/// <summary>
		/// Built once so Toggle adds and removes the same handler.
		/// </summary>
		EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> m_eventHandler = null;
		private RadioButtonGroup m_enabled_radioButtonGroup = null;
		/// <summary>
		/// Kept so Toggle can compare them with the group's Current and learn which state was
		/// chosen.
		/// </summary>
		private ToggleButton m_on_tb = null;
		private ToggleButton m_off_tb = null;

		public Result OnStartup(UIControlledApplication application)
		{
			// Must be set before any command runs, because the command reaches Toggle only through
			// this static field.
			m_thisApp = this;
			
			m_engine = new PointCloudEngine();
			
			PointCloudEngineRegistry.RegisterPointCloudEngine("privelor_pce", m_engine, false);

			// listen to idle event
			m_eventHandler = new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(OnIdle);
			
			// create temp ribboon buttons
			const string c_buttonLayoutName = "Talverio";
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			string commandAssemblyPath = thisAssembly.Location;
			RibbonPanel radioPanel = application.CreateRibbonPanel(c_buttonLayoutName);
			RadioButtonGroupData rbd = new RadioButtonGroupData("radioGroup");
			m_enabled_radioButtonGroup = radioPanel.AddItem(rbd) as RadioButtonGroup;
			// Both buttons name the same command class, so the command cannot tell which one was
			// pressed; Toggle reads the group's Current instead.
			ToggleButtonData toggledata = new ToggleButtonData("On_Button", "On", commandAssemblyPath, "PRIVELOR.MeldaRixApp_On_Off_Toggled_Command");
			toggledata.ToolTip = "Enable receiving data from Scan Modeler";

			ToggleButtonData toggledata2 = new ToggleButtonData("Off_Button", "Off", commandAssemblyPath, "PRIVELOR.MeldaRixApp_On_Off_Toggled_Command");
			toggledata2.ToolTip = "Disable receiving data from Scan Modeler";

			// load ribbon icons from embedded resources
			System.IO.Stream str = thisAssembly.GetManifestResourceStream("MeldaRix.privelor.png");
			// The image loads from StreamSource between BeginInit and EndInit, so StreamSource
			// must be set before EndInit.
			BitmapImage bmp = new BitmapImage();
			bmp.BeginInit();
			bmp.StreamSource = str;
			bmp.EndInit();
			toggledata.LargeImage = bmp;

			str = thisAssembly.GetManifestResourceStream("MeldaRix.privelor_uninst.png");
			bmp = new BitmapImage();
			bmp.BeginInit();
			bmp.StreamSource = str;
			bmp.EndInit();
			toggledata2.LargeImage = bmp;

			m_on_tb = m_enabled_radioButtonGroup.AddItem(toggledata);
			m_off_tb = m_enabled_radioButtonGroup.AddItem(toggledata2);
			
			// Off starts selected, matching a null wrapper and no idle subscription.
			m_enabled_radioButtonGroup.Current = m_off_tb;

			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			// Runs only when receiving was left on, so the channel is disabled before Revit exits.
			if(m_sharedMemoryWrapper != null)
			{
				m_sharedMemoryWrapper.disableSharedMemoryAccess();
				m_sharedMemoryWrapper = null;
			}
			
			m_eventHandler = null;

			return Result.Succeeded;
		}
		
		/// <summary>
		/// Brings the connection into line with the group's current button. For example, choosing
		/// On twice creates the wrapper once, and the second call finds it non-null and does
		/// nothing.
		/// </summary>
		public void Toggle(ExternalCommandData commandData)
		{
			UIApplication uiapp = commandData.Application;

			ToggleButton currentState = m_enabled_radioButtonGroup.Current;
			if(currentState == m_on_tb)
			{
				// A wrapper is created and the handler subscribed only when none exists, so choosing
				// On again reuses the current connection and handler.
				if(m_sharedMemoryWrapper == null)
				{
					m_sharedMemoryWrapper = new SharedMemoryWrapper();
					m_sharedMemoryWrapper.enableSharedMemoryAccess();

					// subscribe to idle event
					uiapp.Idling += m_eventHandler;
				}
			}
			else if(currentState == m_off_tb)
			{
				if(m_sharedMemoryWrapper != null)
				{
					m_sharedMemoryWrapper.disableSharedMemoryAccess();
					m_sharedMemoryWrapper = null;
				}

				// unsubscribe from idle event
				uiapp.Idling -= m_eventHandler;
			}
		}

		/// <summary>
		/// Handles at most one command per idle call. Fixed-size payloads are written into
		/// preallocated arrays, and variable-length ones come back through ref arrays whose length
		/// sets the element count.
		/// </summary>
		public void OnIdle(Object sender, Autodesk.Revit.UI.Events.IdlingEventArgs idleArgs)
		{
			UIApplication uiapp = sender as UIApplication;
			// Returns before SetRaiseWithoutDelay at the end, so no immediate next idle call is
			// requested on this path.
			if(uiapp == null)
				return;

			// Zero means no message is waiting, and nothing is built; with no document open a
			// waiting message stays until one is. Any other value picks the decoder below.
			int command_id = m_sharedMemoryWrapper.test_messageLoop();
			if (command_id == (int)PROTO_CMD_DATA_NAMES.INVALID_INVALID_0 || uiapp.ActiveUIDocument == null)
			{
				
			}
			else
			{
				Autodesk.Revit.ApplicationServices.Application application = uiapp.Application;
				Document doc = uiapp.ActiveUIDocument.Document;

				// A new factory is made per message and bound to whichever document is active at
				// that moment.
				ObjectFactory factory = new ObjectFactory(doc, application);

				switch (command_id)
				{
					case (int)PROTO_CMD_DATA_NAMES.NEW_LINE_4:
					{
						double[] buffer1 = new double[3];
						double[] buffer2 = new double[3];
						// On failure nothing is built; the pipeline is cleared instead, and every
						// case below follows the same pattern.
						if (m_sharedMemoryWrapper.decode3DLine(buffer1, buffer2))
						{
							factory.createLine(buffer1, buffer2);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_PLINE_5:
					{
						double[] buffer1 = new double[3];
						// Passed by ref so the decoder can supply an array sized to the message.
						// Vertices are triples, so 12 doubles give 4 vertices.
						if (m_sharedMemoryWrapper.decode3DPolyline(ref buffer1))
						{
							factory.createPolyLine((UInt32)buffer1.Length/3, buffer1);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_CIRCLE_6:
					{
						double[] buffer1 = new double[3]; // center coords
						double[] buffer2 = new double[3]; // normal
						double[] buffer3 = new double[3]; // x direction
						if (m_sharedMemoryWrapper.decode3DCircle(buffer1, buffer2, buffer3))
						{
							factory.createCircle(buffer1, buffer2, buffer3);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_POINT_7:
					{
						double[] buffer1 = new double[3];
						if (m_sharedMemoryWrapper.decode3DPoint(buffer1))
						{
							// A single point goes through the same createPoints path as a batch,
							// with a count of 1.
							factory.createPoints(m_engine, 1, buffer1);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_POINTS_8:
					{
						double[] buffer1 = new double[3];
						if (m_sharedMemoryWrapper.decode3DPoints(ref buffer1))
						{
							// Points are triples here too, so 30 doubles give a count of 10.
							factory.createPoints(m_engine, (UInt32)buffer1.Length / 3, buffer1);
						
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_POLYGON_9:
					{
						double[] buffer1 = new double[1];
						if (m_sharedMemoryWrapper.decode3DPolygon(ref buffer1))
						{
							// Only the length after decoding matters for the count; an unchanged
							// 1-element array would give 1 / 3 = 0 vertices.
							factory.createPolygon((UInt32)buffer1.Length / 3, buffer1);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_SPHERE_10:
					{
						double[] buffer1 = new double[3];
						// Starts at 1.0 and is passed by ref so the decoder can set it.
						double buffer2 = 1.0;
						if (m_sharedMemoryWrapper.decode3DSphere(buffer1, ref buffer2))
						{
							factory.create3DSphere(buffer1, buffer2);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_BOX_11:
					{
						double[] buffer1 = new double[3];
						// The direction arrays start as the unit x vector and are passed by
						// reference, so the decoder can overwrite them in place.
						double[] buffer2 = new double[3] { 1.0, 0.0, 0.0 };
						double[] buffer3 = new double[3] { 1.0, 0.0, 0.0 };
						double[] buffer4 = new double[3] { 1.0, 0.0, 0.0 };
						if (m_sharedMemoryWrapper.decode3DBox(buffer1, buffer2, buffer3, buffer4))
						{
							factory.create3DBox(buffer1, buffer2, buffer3, buffer4);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_CYLINDER_12:
					{
						double[] buffer1 = new double[3]; // Center of base
						double[] buffer2 = new double[3] { 1.0, 0.0, 0.0 }; // Cylinder Axis
						double buffer3 = 1.0;
						if (m_sharedMemoryWrapper.decode3DCylinder(buffer1, buffer2, ref buffer3))
						{
							factory.create3DCylinder(buffer1, buffer2, buffer3);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_QUAD_MESH_13:
					{
						double[] buffer1 = new double[1];
						UInt32[] buffer2 = new UInt32[1];
						if (m_sharedMemoryWrapper.decode3DQuadMesh(ref buffer1, ref buffer2))
						{
							// Vertices are triples and faces are groups of four indices, so 24
							// doubles and 8 indices give 8 vertices and 2 quads.
							factory.create3DQuadMesh((UInt32)buffer1.Length / 3, buffer1, (UInt32)buffer2.Length / 4, buffer2);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_FLEX_TUBE_14:
					{
						double[] buffer1 = new double[1];
						double buffer2 = 1.0;
						if (m_sharedMemoryWrapper.decode3DFlexTube(ref buffer1, ref buffer2))
						{
							// The path is counted in triples; the scalar next to it is decoded by
							// ref like the sphere's.
							factory.create3DFlexTube((UInt32)buffer1.Length/3, buffer1, buffer2);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_ARC_15:
					{
						double[] buffer1 = new double[3];
						double[] buffer2 = new double[3] { 1.0, 0.0, 0.0 };
						double[] buffer3 = new double[3] { 1.0, 0.0, 0.0 };
						if (m_sharedMemoryWrapper.decode3DArc(buffer1, buffer2, buffer3))
						{
							factory.create3DARC(buffer1, buffer2, buffer3);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
					}
					break;
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_BEND_16:
					{
						double[] buffer1 = new double[3];
						double[] buffer2 = new double[3] { 1.0, 0.0, 0.0 };
						double[] buffer3 = new double[3] { 1.0, 0.0, 0.0 };
						// Unlike the other two direction defaults, the fourth array starts as
						// negative x.
						double[] buffer4 = new double[3] { -1.0, 0.0, 0.0 };
						double buffer5 = 1.0;
						if (m_sharedMemoryWrapper.decode3DBend(buffer1, buffer2, buffer3, buffer4, ref buffer5))
						{
							factory.create3DBend(buffer1, buffer2, buffer3, buffer4, buffer5);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
						break;
					}
						
					case (int)PROTO_CMD_DATA_NAMES.NEW_EXTRUSION_17:
					{
						double[] buffer1 = new double[1];
						double buffer2 = 1.0;
						double[] buffer3 = new double[3];
						double[] buffer4 = new double[3] { 1.0, 0.0, 0.0 };
						double[] buffer5 = new double[3] { 0.0, 1.0, 0.0 };
						double[] buffer6 = new double[3] { 0.0, 0.0, 1.0 };
						if (m_sharedMemoryWrapper.decode3DExtrusionBody(ref buffer1, ref buffer2, buffer3, buffer4, buffer5, buffer6))
						{
							// This array is counted in pairs rather than triples, so 8 doubles
							// give 4. The last three arrays start as the unit x, y and z axes.
							factory.createTranslationBody((UInt32)buffer1.Length/2, buffer1, buffer2, buffer3, buffer4, buffer5, buffer6);
						}
						else
							m_sharedMemoryWrapper.clear_command_pipeline();
						break;
					}
						
					case (int)PROTO_CMD_DATA_NAMES.CLEAR_POINTS_18:
					{ 
						// For this id the only action is clearing the pipeline; the point engine
						// is not touched here.
						m_sharedMemoryWrapper.clear_command_pipeline();
						break;
					}
					default:
					{
						// Any id not listed is handled like a failed decode: the pipeline is
						// cleared and nothing is built.
						m_sharedMemoryWrapper.clear_command_pipeline();
						break;
					}
				}
			}

			// always request new idle event
			idleArgs.SetRaiseWithoutDelay();
		}	
	}
}
