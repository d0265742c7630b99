/*
 * A Revit add-in that, once switched on from a ribbon toggle, asks a shared-memory wrapper for a
 * message type during Revit's idle time and turns each decoded geometry message into Revit objects
 * through ObjectFactory. OnStartup stores the single app instance in a static field, registers a
 * point-cloud engine under a fixed name and builds an On/Off radio group whose two buttons both
 * run the same command. That command calls Toggle, which reads the group's current button to
 * create the wrapper and subscribe OnIdle, or to disable the wrapper and unsubscribe. OnIdle
 * decodes each message's payload and clears the pipeline on a failed decode or an unhandled type.
 * WarningSwallower deletes warning-level failures during failure preprocessing.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Windows.Media.Imaging;

namespace PRIVELOR
{
  /// <summary>
  /// Manual mode means Revit does not open a transaction around Execute; this command only changes
  /// subscription state.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  class Talverio2RevitApp_On_Off_Toggled_Command : Autodesk.Revit.UI.IExternalCommand
  {
    /// <summary>
    /// Both the On and the Off button are bound to this command, so Execute cannot tell which was
    /// pressed and leaves that decision to Toggle. It always reports success.
    /// </summary>
    public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
      // m_thisApp is set in OnStartup, which is where the buttons that run this command are
      // created.
      SolvaLorApp.m_thisApp.Toggle(commandData);
      return Result.Succeeded;
    }
  }

  public class SolvaLorApp : Autodesk.Revit.UI.IExternalApplication
  {
    // Global Access Pointer to this App
    static internal SolvaLorApp m_thisApp = null;

    /// <summary>
    /// Non-null exactly while receiving is on; Toggle and OnShutdown use null as the off marker,
    /// and OnIdle uses it without a check because the idle handler is only attached while it is
    /// set.
    /// </summary>
    private shmemwrapper.SharedMemoryWrapper m_sharedMemoryWrapper = null;
    /// <summary>
    /// Created once at startup and later passed to createPoints, so point messages go through the
    /// same engine instance that was registered.
    /// </summary>
    private PRIVELOR.PointCloudEngine m_engine = null;

    /// <summary>
    /// A single delegate instance is kept so the same object can be both added to and removed from
    /// the Idling event.
    /// </summary>
    private EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> m_eventHandler = null;
    /// <summary>
    /// The group and its two buttons are kept so Toggle can compare the group's Current button
    /// against them by reference.
    /// </summary>
    private Autodesk.Revit.UI.RadioButtonGroup m_enabled_radioButtonGroup = null;
    private Autodesk.Revit.UI.ToggleButton m_on_tb = null;
    private Autodesk.Revit.UI.ToggleButton m_off_tb = null;

    // OnStartup is called once only when the Revit Program is itself launched
    public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application)
    {
      m_thisApp = this;

      // The engine is registered as "privelor_pce"; OnShutdown unregisters by the same string, so
      // the two names must stay identical.
      m_engine = new PointCloudEngine();

      // register an engine by name - it will be accessible with this name through PointClouds API
      Autodesk.Revit.DB.PointClouds.PointCloudEngineRegistry.RegisterPointCloudEngine("privelor_pce", m_engine, false);

      // The handler is only built here, not attached; Toggle subscribes it when On is chosen.
      m_eventHandler = new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.OnIdle);
      Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
      // The assembly's own location is given as the button assembly path, so Revit loads the
      // command class from this same DLL.
      string commandAssemblyPath = thisAssembly.Location;

      Autodesk.Revit.UI.RibbonPanel ribbonPanel = application.CreateRibbonPanel("Talverio");
      Autodesk.Revit.UI.RadioButtonGroupData radioButtonGroupData = new Autodesk.Revit.UI.RadioButtonGroupData("radioGroup");
      m_enabled_radioButtonGroup = ribbonPanel.AddItem(radioButtonGroupData) as Autodesk.Revit.UI.RadioButtonGroup;

      // Create two toggle buttons.

      Autodesk.Revit.UI.ToggleButtonData toggleButtonData1;
      // Both buttons name the same command class; which one was pressed is only visible through
      // the radio group's Current button.
      toggleButtonData1 = new Autodesk.Revit.UI.ToggleButtonData("On_Button", "On", commandAssemblyPath, typeof(Talverio2RevitApp_On_Off_Toggled_Command).FullName) { ToolTip = "Enable receiving data from Scan Modeler" };

      Autodesk.Revit.UI.ToggleButtonData toggleButtonData2 = new Autodesk.Revit.UI.ToggleButtonData("Off_Button", "Off", commandAssemblyPath, typeof(Talverio2RevitApp_On_Off_Toggled_Command).FullName) { ToolTip = "Disable receiving data from Scan Modeler" };

      // Resource names are the assembly's default namespace plus the file name;
      // GetManifestResourceStream returns null when no resource has that name.
      Stream manifestAddress = thisAssembly.GetManifestResourceStream("SolvaLor.privelor.png");
      Stream manifestAddress_uninst = thisAssembly.GetManifestResourceStream("SolvaLor.privelor_uninst.png");

      // Setting StreamSource between BeginInit and EndInit makes the BitmapImage decode the icon
      // from the resource stream.
      BitmapImage bitmapImage = new BitmapImage();
      bitmapImage.BeginInit();
      bitmapImage.StreamSource = manifestAddress;
      bitmapImage.EndInit();
      toggleButtonData1.LargeImage = bitmapImage;

      BitmapImage bitmapImage_uninst = new BitmapImage();
      bitmapImage_uninst.BeginInit();
      bitmapImage_uninst.StreamSource = manifestAddress_uninst;
      bitmapImage_uninst.EndInit();
      toggleButtonData2.LargeImage = bitmapImage_uninst;

      m_on_tb = m_enabled_radioButtonGroup.AddItem(toggleButtonData1);
      m_off_tb = m_enabled_radioButtonGroup.AddItem(toggleButtonData2);
      // Off is selected at startup, matching the initial state of no wrapper and no idle
      // subscription.
      m_enabled_radioButtonGroup.Current = m_off_tb;

      return Result.Succeeded;
    }

    // OnShutdown is called once only when the Revit program is closed
    public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
    {
      Autodesk.Revit.DB.PointClouds.PointCloudEngineRegistry.UnregisterPointCloudEngine("privelor_pce");

      // If receiving is still on at exit, shared-memory access is disabled before the reference is
      // dropped.
      if (null != m_sharedMemoryWrapper)
      {
        m_sharedMemoryWrapper.disableSharedMemoryAccess();
        m_sharedMemoryWrapper = null;
      }
      m_eventHandler = null;
      return Result.Succeeded;
    }

    public void Toggle(Autodesk.Revit.UI.ExternalCommandData commandData)
    {
      Autodesk.Revit.UI.UIApplication app = commandData.Application;
      Autodesk.Revit.UI.ToggleButton cur = m_enabled_radioButtonGroup.Current;

      // Any Current value other than the two stored buttons leaves the state unchanged.
      if (cur == m_on_tb)
      {
        // The null check makes a second press of On do nothing: no second wrapper and no duplicate
        // subscription, which would otherwise run OnIdle twice per idle event.
        if (null == m_sharedMemoryWrapper)
        {
          m_sharedMemoryWrapper = new shmemwrapper.SharedMemoryWrapper();
          m_sharedMemoryWrapper.enableSharedMemoryAccess();
          app.Idling += this.m_eventHandler;
        }
      }
      else if (cur == m_off_tb)
      {
        if (null != m_sharedMemoryWrapper)
        {
          m_sharedMemoryWrapper.disableSharedMemoryAccess();
          m_sharedMemoryWrapper = null;
        }
        // This runs even when the wrapper was already null; under .NET event rules, removing a
        // delegate that is not attached has no effect.
        app.Idling -= this.m_eventHandler;
      }
    }

    // The idle handler
    public void OnIdle(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs idleArgs)
    {
      // If the sender is not a UIApplication the method returns before SetRaiseWithoutDelay, so no
      // immediate follow-up idle is requested.
      Autodesk.Revit.UI.UIApplication app = sender as Autodesk.Revit.UI.UIApplication;

      if (null == app)
        return;

      // The returned int is compared against PROTO_CMD_DATA_NAMES values, and INVALID_INVALID_0 is
      // treated as nothing to handle.
      int messageType = m_sharedMemoryWrapper.test_messageLoop();

      // as the default behaviour of idle we should set the request for another idle event

      // With no document open, a waiting message stays until one is.
      if (messageType != (int)shmemwrapper.PROTO_CMD_DATA_NAMES.INVALID_INVALID_0 && null != app.ActiveUIDocument)
      {
        Autodesk.Revit.ApplicationServices.Application application = app.Application;
        // A new factory is built for each message so it always targets whichever document is
        // active at that moment.
        ObjectFactory objFactory = new ObjectFactory(app.ActiveUIDocument.Document, application);

        switch (messageType)
        {
          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_LINE_4:
          {
                // Fixed-size arrays are passed without ref and filled in place, so the caller
                // sizes them for x, y and z.
                double[] pt1 = new double[3], pt2 = new double[3];
                if(m_sharedMemoryWrapper.decode3DLine(pt1,pt2)){
                    objFactory.createLine(pt1, pt2);
                }
                else{
                    // On a failed decode no geometry is created and the command pipeline is
                    // cleared instead.
                    m_sharedMemoryWrapper.clear_command_pipeline();
                }
            }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_PLINE_5:
          {
            // Passed by ref so the decoder can hand back an array of any length; the point count
            // is its length over 3, e.g. 12 doubles give 4 points, and integer division drops any
            // remainder.
            double[] pts = new double[3];
            if(m_sharedMemoryWrapper.decode3DPolyline(ref pts))
            {
                uint num_pts = (uint)pts.Length/3;
                objFactory.createPolyLine(num_pts, pts);
            }
            else{
                m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_CIRCLE_6:
          {
            double[] cnt = new double[3], normal = new double[3], pt = new double[3];
            if(m_sharedMemoryWrapper.decode3DCircle(cnt, normal, pt)){
                objFactory.createCircle(cnt, normal, pt);
            }
            else{
                m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_POINT_7:
          {
            double[] pt = new double[3];
            if(m_sharedMemoryWrapper.decode3DPoint(pt)){
              // A single point is sent with a count of 1 through the same createPoints path as
              // point batches, using the registered engine.
              objFactory.createPoints(m_engine, 1, pt);
            }
            else{
              m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_POINTS_8:
          {
            double[] pts = new double[3];
            if(m_sharedMemoryWrapper.decode3DPoints(ref pts)){
              uint num_pts = (uint)pts.Length/3;
              objFactory.createPoints(m_engine, num_pts, pts);
            }
            else{
              m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_POLYGON_9:
          {
            // The starting length of 1 only matters if the decoder leaves the array as it is; the
            // count is taken from whatever array comes back.
            double[] pts = new double[1];
            if(m_sharedMemoryWrapper.decode3DPolygon(ref pts)){
                uint num_pts = (uint)pts.Length/3;
                objFactory.createPolygon(num_pts, pts);
            }
            else{
              m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_SPHERE_10: //DecodeSphereMessage
          {
            // The radius starts at 1 and is overwritten through ref when decoding succeeds.
            double[] cnt = new double[3]; double rd = 1;
            if(m_sharedMemoryWrapper.decode3DSphere(cnt, ref rd)){
                objFactory.create3DSphere(cnt, rd);
            }
            else{
                m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_BOX_11: //DecodeWireFrameBoxMessage
          {
            double[] cnt = new double[3];
            // All three axis arrays start as {1, 0, 0} and are filled in place by decode3DBox.
            double[] X = new double[]{ 1, 0, 0 }; double[] Y = new double[]{ 1, 0, 0 }; double[] Z = new double[]{ 1, 0, 0 };
            if(m_sharedMemoryWrapper.decode3DBox(cnt,X,Y,Z)){
              objFactory.create3DBox(cnt,X,Y,Z);
            }
            else{
              m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_CYLINDER_12: //DecodeCylinderMessage
          {
            double[] cnt = new double[3];
            double[] X = new double[]{ 1, 0, 0 };
            double rd = 1;
            if(m_sharedMemoryWrapper.decode3DCylinder(cnt, X, ref rd)){
                objFactory.create3DCylinder(cnt, X, rd);
            }
            else{
              m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_QUAD_MESH_13://QuadMeshMessage
          {   double[] pts = new double[1];
              uint[] quad_list = new uint[1];
              if(m_sharedMemoryWrapper.decode3DQuadMesh(ref pts, ref quad_list)){
                  uint num_pts = (uint)pts.Length/3;
                  // Quads are four indices each into the point list, e.g. 8 indices give 2 quads.
                  uint num_quads = (uint)quad_list.Length/4;
                  objFactory.create3DQuadMesh(num_pts, pts, num_quads, quad_list);
              }
              else{
                  m_sharedMemoryWrapper.clear_command_pipeline();
              }
          }
          break;
          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_FLEX_TUBE_14: //FlexTubeMessage
          {
              // The tube path is a flat x, y, z list like the polyline, with one radius for the
              // whole tube.
              double[] pts = new double[1]; double rad=1;
              if(m_sharedMemoryWrapper.decode3DFlexTube(ref pts, ref rad)){
                uint num_pts = (uint)pts.Length/3;
                objFactory.create3DFlexTube(num_pts, pts, rad);
              }
              else{
                  m_sharedMemoryWrapper.clear_command_pipeline();
              }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_ARC_15: //DecodeArcMessage
          {
            double[] cnt = new double[3];
            // The arc takes a centre and two direction arrays, each filled in place by
            // decode3DArc.
            double[] X = new double[]{ 1, 0, 0 }, Z = new double[]{ 1, 0, 0 };
            if(m_sharedMemoryWrapper.decode3DArc(cnt,X,Z)){
                objFactory.create3DARC(cnt, X, Z);
            }
            else{
                m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_BEND_16: //BendMeshMessage
          {
            double[] pos = new double[3];
            // sd starts as {-1, 0, 0} while both axes start as {1, 0, 0}; all four arrays are
            // filled in place.
            double[] xaxis = new double[]{ 1, 0, 0 }, yaxis = new double[]{ 1, 0, 0 }, sd = new double[]{ -1, 0, 0 };
            double rd = 1;
            if(m_sharedMemoryWrapper.decode3DBend(pos, xaxis, yaxis, sd, ref rd)){
                objFactory.create3DBend(pos, xaxis, yaxis, sd, rd);
            }
            else{
                m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.NEW_EXTRUSION_17: //EB_ExtrusionMessage
          {
            double[] pts = new double[1];
            double depth = 1;
            double[] pos = new double[3]; double[] V = new double[]{ 1, 0, 0 }, N = new double[]{ 0, 1, 0 }, W = new double[]{ 0, 0, 1 };
            if(m_sharedMemoryWrapper.decode3DExtrusionBody(ref pts, ref depth, pos, V, N, W)){
            // The profile is divided by 2, not 3, so its points are 2D pairs, e.g. 10 doubles give
            // 5 points, which pos and the V, N, W axes place in the model.
            uint num_pts = (uint)pts.Length/2;
            objFactory.createTranslationBody(num_pts, pts, depth, pos, V, N, W);
            }
            else{
            m_sharedMemoryWrapper.clear_command_pipeline();
            }
          }
          break;

          case (int)shmemwrapper.PROTO_CMD_DATA_NAMES.CLEAR_POINTS_18:   // "Clear Points"
          {
            // This message only clears the pipeline and makes no change to the Revit document.
            m_sharedMemoryWrapper.clear_command_pipeline();
          }
          break;
          default:
          {
            // Any type without a case here is cleared the same way, so no other geometry is built
            // from it.
            m_sharedMemoryWrapper.clear_command_pipeline();
          }
          break;
        }//switch
      } // if

      // regardless of what we get - reaffirm we want another idle event.
      idleArgs.SetRaiseWithoutDelay();

      return;
    }
  }

  /// <summary>
  /// Used as a failures preprocessor: it removes warning-level messages and leaves every other
  /// severity for Revit's normal failure handling.
  /// </summary>
  public class WarningSwallower : IFailuresPreprocessor
  {
    public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
    {
      IList<FailureMessageAccessor> lstFma = a.GetFailureMessages();
      foreach (FailureMessageAccessor fma in lstFma)
      {
        FailureSeverity fseverity = fma.GetSeverity();
        // Only Warning severity is deleted; errors stay in the accessor.
        if (fseverity == FailureSeverity.Warning)
          a.DeleteWarning(fma);
      }
      // Continue tells Revit to go on with failure processing for whatever messages remain.
      return FailureProcessingResult.Continue;
    }
  }
};
