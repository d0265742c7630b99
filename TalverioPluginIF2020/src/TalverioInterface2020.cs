/*
 * Exposes a COM class whose geometry methods forward each call to one static .NET event handler.
 * Each method passes the operation name as a string and its arguments as an object array. The
 * handler must be attached before any COM call arrives, or the method throws. RegisterSingleton
 * publishes the class factory from the running process and keeps a cookie, which
 * UnregisterSingleton later uses to revoke it. The registration hooks rewrite the CLSID entry so
 * COM starts a local-server executable instead of loading the assembly in-process.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace COMPluginInterface
{
    /// <summary>
    /// A dual interface serves both vtable and IDispatch callers. Late-bound callers invoke by
    /// DispId, so each id here must match the DispId on the same method in the class.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("C35B0AC6-356B-43A7-AC7E-EC8EED5C4143")]
    public interface ITalverio2HiCADInterface2020
    {
        [DispId(1)]
        void createPoint(double x, double y, double z);

        /// <summary>
        /// The coordinates are a flat array of x, y, z triples. For example, two points are sent as
        /// six doubles: x0,y0,z0,x1,y1,z1.
        /// </summary>
        [DispId(2)]
        void createPoints(uint nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] coordinates); // nrPoints*3

        [DispId(3)]
        void createLine(double x0, double y0, double z0, double x1, double y1, double z1);

        [DispId(4)]
        void createPolyline(uint nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] coordinates); // nrPoints*3

        [DispId(5)]
        void createCircle([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] center, double radius, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] normal);
        // center, normal -> 3 components

        [DispId(6)]
        void createPolygon(uint nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] vertexCoordinates); // nrPoints*3
        
        [DispId(7)]
        void createSphere(double x, double y, double z, double radius);

        [DispId(8)]
        void create3DBox([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] originXYZ, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] xAxis, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] yAxis, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] zAxis);

        [DispId(9)]
        void createCylinder(double x0, double y0, double z0, double x1, double y1, double z1, double radius);

        /// <summary>
        /// quadIndices is marshalled as an int SafeArray, while coordinates use the same flat
        /// triple layout as createPoints.
        /// </summary>
        [DispId(10)]
        void create3DQuadMesh(uint nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] coordinates, uint nrQuads, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] int[] quadIndices); // nrPoints*3

        [DispId(11)]
        void create3DFlexTube(uint nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] centerCoordinates, double radius); // nrPoints*3
        
        [DispId(12)]
        void create3DARC([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] startP, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] endP, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] normal, double radius);

        [DispId(13)]
        void create3DBend([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] startP_circle, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] endP_circle, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] normal_circle, double radius_circle, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] normal_startP, double radius_bend);

        /// <summary>
        /// The polygon is given in 2D as x, y pairs, so four polygon points take eight doubles. The
        /// other four vectors are 3D.
        /// </summary>
        [DispId(14)]
        void createTranslationBody(uint nrPolygonPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] polygon2DCoordinates_xy, double length, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] originXYZ, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] left_xyz, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] up_xyz, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] double[] direction_xyz);

        /// <summary>
        /// DispId 100 is kept apart from the 1–14 range used by the geometry calls.
        /// </summary>
        [DispId(100)]
        void redraw_scene();
    }

    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the members of the implemented interface,
    /// with that interface's DispIds.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("A2131D59-7BC8-4E51-8D38-54D0F901E059"), ComSourceInterfaces(typeof(ITalverio2HiCADInterface2020))]
    public class TalverioInterface2020: ITalverio2HiCADInterface2020
    {
        [ComVisible(false)]
        public delegate void ExecFunctionHandler(string name, params object[] args);
        /// <summary>
        /// The event is static, so every instance COM creates routes its calls to the same
        /// subscriber in this process.
        /// </summary>
        public static event ExecFunctionHandler ExecFunctionEvent;

        [DispId(1)]
        public void createPoint(double x, double y, double z)
        {
            // The event is null when nothing has subscribed. The exception then reaches the COM
            // caller as a failure HRESULT instead of a NullReferenceException.
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // The string matches the method name, so the handler chooses the operation from that
            // name and reads the values from args in the order listed.
            ExecFunctionEvent("createPoint", new object[] { x, y, z });
        }

        [DispId(2)]
        public void createPoints(uint nrPoints, double[] xyzCoords)
        {
            if (ExecFunctionEvent == null) // xyzCoords size = 3 * nrPoints
                throw new InvalidOperationException("No function handler attached");
            // The array is passed through unchanged. Nothing here checks that its length agrees
            // with nrPoints.
            ExecFunctionEvent("createPoints", new object[] { nrPoints, xyzCoords});
        }

        [DispId(3)]
        public void createLine(double x0, double y0, double z0, double x1, double y2, double z3)
        {
            if (ExecFunctionEvent == null) 
                throw new InvalidOperationException("No function handler attached");
            // The handler receives six values: first the start point's x, y, z, then the end
            // point's.
            ExecFunctionEvent("createLine", new object[] { x0, y0, z0, x1, y2, z3 });
        }

        [DispId(4)]
        public void createPolyline(uint nrPoints, double[] coordinates)
        {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            
            ExecFunctionEvent("createPolyline", new object[] { nrPoints, coordinates});
        }

        [DispId(5)]
        public void createCircle(double[] center, double radius, double[] normal)
        {
            if (ExecFunctionEvent == null) // center, normal -> 3 comp for each for x,y,z
                throw new InvalidOperationException("No function handler attached");
            // The center and normal arrays go through as they are, so the handler receives two
            // arrays around the radius.
            ExecFunctionEvent("createCircle", new object[] { center, radius, normal });
        }

        [DispId(6)]
        public void createPolygon(uint nrPoints, double[] coordinates)
        {
            if (ExecFunctionEvent == null) // coordinates size = 3 * nrPoints
                throw new InvalidOperationException("No function handler attached");
            ExecFunctionEvent("createPolygon", new object[] { nrPoints, coordinates});
        }

        [DispId(7)]
        public void createSphere(double x, double y, double z, double radius) {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // Four values arrive: the center coordinates, then the radius last.
            ExecFunctionEvent("createSphere", new object[] { x,y,z, radius });
        }

        [DispId(8)]
        public void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
            if (ExecFunctionEvent == null) // all raxis 3 comp
                throw new InvalidOperationException("No function handler attached");
            // The handler gets four arrays: the origin first, then the three axes in x, y, z
            // order.
            ExecFunctionEvent("create3DBox", new object[] { originXYZ , xAxis , yAxis , zAxis });
        }

        [DispId(9)]
        public void createCylinder(double x0, double y0, double z0, double x1, double y1, double z1, double radius)
        {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // Seven values: two endpoints as coordinate triples, then the radius.
            ExecFunctionEvent("createCylinder", new object[] { x0, y0, z0, x1, y1, z1, radius });
        }

        [DispId(10)]
        public void create3DQuadMesh(uint nrPoints, double[] coordinates, uint nrQuads, int[] quadIndices)
        {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // The counts are boxed as uint and the index array as int[], so the handler must unbox
            // them with those types.
            ExecFunctionEvent("create3DQuadMesh", new object[] { nrPoints, coordinates , nrQuads , quadIndices});
        }

        [DispId(11)]
        public void create3DFlexTube(uint nrPoints, double[] centerCoordinates, double radius)
        {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // Three entries: the point count, the flat centerline coordinates, and the tube
            // radius.
            ExecFunctionEvent("create3DFlexTube", new object[] { nrPoints , centerCoordinates , radius});
        }

        [DispId(12)]
        public void create3DARC(double[] startP, double[] endP, double[] normal, double radius)
        {
            if (ExecFunctionEvent == null) // all 3 comp
                throw new InvalidOperationException("No function handler attached");
            // The radius comes last, after the start point, end point and normal arrays.
            ExecFunctionEvent("create3DARC", new object[] { startP, endP, normal , radius});
        }

        [DispId(13)]
        public void create3DBend(double[] startP_circle, double[] endP_circle, double[] normal_circle, double radius_circle, double[] normal_startP, double radius_bend)
        {
            if (ExecFunctionEvent == null) // startP_circle , endP_circle , normal_circle , normal_startP all 3comp
                throw new InvalidOperationException("No function handler attached");
            // Four 3D arrays and two radii, in the parameter order, with radius_bend last.
            ExecFunctionEvent("create3DBend", new object[] { startP_circle, endP_circle, normal_circle, radius_circle, normal_startP , radius_bend});
        }

        // originXYZ, left_xyz, up_xyz, direction_xyz all 3 comp
        [DispId(14)]
        public void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length, double[] originXYZ, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        {
            if (ExecFunctionEvent == null) // polygon2DCoordinates_xy component = 2*nrPolygonPoints
                throw new InvalidOperationException("No function handler attached");
            // Seven entries are passed: count, 2D polygon, length, then the four 3D vectors in
            // parameter order.
            ExecFunctionEvent("createTranslationBody", new object[] { nrPolygonPoints, polygon2DCoordinates_xy, length, originXYZ, left_xyz, up_xyz, direction_xyz });
        }

        [DispId(100)]
        public void redraw_scene()
        {
            if (ExecFunctionEvent == null)
                throw new InvalidOperationException("No function handler attached");
            // An empty array is passed, so the handler sees args with length zero rather than
            // null.
            ExecFunctionEvent("redraw_scene", new object[] {});
        }


        /// <summary>
        /// Holds the registration cookie returned by RegisterTypeForComClients. It stays 0 until
        /// RegisterSingleton runs.
        /// </summary>
        static int _cookie = 0;

        /// <summary>
        /// Makes the running process the server for this CLSID under local and remote activation.
        /// MultipleUse lets the one registered factory serve more than one activation.
        /// </summary>
        public static void RegisterSingleton()
        {
            RegistrationServices regSvc = new RegistrationServices();
            // A second call overwrites the stored cookie, so only the latest registration can be
            // revoked through UnregisterSingleton.
            _cookie = regSvc.RegisterTypeForComClients(typeof(TalverioInterface2020), RegistrationClassContext.LocalServer | RegistrationClassContext.RemoteServer, RegistrationConnectionType.MultipleUse);
        }

        /// <summary>
        /// Revokes the factory registered by RegisterSingleton. It depends on that earlier call
        /// having stored a real cookie.
        /// </summary>
        public static void UnregisterSingleton()
        {
            RegistrationServices regSvc = new RegistrationServices();
            regSvc.UnregisterTypeForComClients(_cookie);
        }

        /// <summary>
        /// Registration runs this hook with the registered type, after the default CLSID keys are
        /// written.
        /// </summary>
        [ComRegisterFunction]
        public static void COMRegister(Type t)
        {
            // Removing InprocServer32 stops COM from loading the assembly into the client's
            // process. The empty catch ignores the case where the key is absent.
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(string.Format(@"CLSID\{{{0}}}\InprocServer32", t.GUID));
            }
            catch
            {
            }
            // CreateSubKey opens the key or creates it, and the using block closes the handle
            // afterwards.
            using (RegistryKey t2 = Registry.ClassesRoot.CreateSubKey(string.Format(@"CLSID\{{{0}}}\LocalServer32", t.GUID)))
            {
                // The path points to an executable one folder above the assembly's directory. For
                // example, an assembly in C:\A\B gives C:\A\B\..\<exe>, which GetFullPath turns
                // into C:\A\<exe>.
                string content = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"..\hicad.exe");
                content = System.IO.Path.GetFullPath(content);
                // The empty name sets the key's default value, which COM reads as the server's
                // launch path.
                t2.SetValue("", content);//设置本地服务器路径
            }


        }

        /// <summary>
        /// Unregistration deletes only LocalServer32 and swallows any error. The InprocServer32 key
        /// removed during registration is not written back here.
        /// </summary>
        [ComUnregisterFunction]
        public static void COMUnregister(Type t)
        {
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(string.Format(@"CLSID\{{{0}}}\LocalServer32", t.GUID));
            }
            catch
            {
            }
        }
    }
}
