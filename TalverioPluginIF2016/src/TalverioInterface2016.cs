/*
 * Exposes a COM-visible dual interface of geometry calls (points, lines, circles, solids, meshes
 * and a scene redraw) and an implementing class that forwards each call as its method name plus
 * argument list to one static delegate. The host attaches handlers through ExecFunctionEvent,
 * whose accessors swap that shared delegate with a compare-exchange loop, and every call throws
 * while no handler is attached. Because the delegate is static, all instances share the same
 * handlers. RegisterSingleton publishes the class from the running process and keeps a cookie that
 * UnregisterSingleton needs later, while COMRegister and COMUnregister run at registration time to
 * point the class's LocalServer32 key at an executable one folder above the assembly.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace COMPluginInterface
{
    /// <summary>
    /// Late-bound clients call members by these DispId numbers, and the implementing class repeats
    /// the same numbers, so a number changed in one place must change in the other.
    /// </summary>
    [ComVisible(true)]
    [Guid("A0D2084E-7045-4C57-B36E-54D2B3C00BFC")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITalverio2HiCADInterface2016
    {
        [DispId(1)]
        void createPoint(double x, double y, double z);

        /// <summary>
        /// Arrays cross COM as SAFEARRAYs of VT_R8, and the count travels as a separate argument,
        /// so the count and the array length reach the handler exactly as the caller sent them.
        /// </summary>
        [DispId(2)]
        void createPoints(UInt32 nrPoints, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] coordinates);

        [DispId(3)]
        void createLine(
            double x0, 
            double y0,
            double z0,
            double x1,
            double y1,
            double z1); 

        [DispId(4)]
        void createPolyline(
            UInt32 nrPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] coordinates);

        [DispId(5)]
        void createCircle(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] center,
            double radius, //m
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] normal);

        [DispId(6)]
        void createPolygon(
            UInt32 nrPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] vertexCoordinates);

        [DispId(7)]
        void createSphere(
            double x,       // x coordinate of center in 3D, m
            double y,
            double z,
            double radius); // radius in m

        [DispId(8)]
        void create3DBox(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] originXYZ, // DBL_ARRAY3 castable type
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] xAxis, // DBL_ARRAY3 castable type
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] yAxis, // DBL_ARRAY3 castable type
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] zAxis); // DBL_ARRAY3 castable type

        [DispId(9)]
        void createCylinder(
            double x0,
            double y0,
            double z0,
            double x1,
            double y1,
            double z1,
            double radius);

        /// <summary>
        /// Coordinates arrive as a VT_R8 SAFEARRAY but quad indices as VT_INT, so a client must
        /// build the index array with integer elements, not doubles.
        /// </summary>
        [DispId(10)]
        void create3DQuadMesh(
            UInt32 nrPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] coordinates,
            UInt32 nrQuads,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)]int[] quadIndices);

        [DispId(11)]
        void create3DFlexTube(
            UInt32 nrPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] centerCoordinates,
            double radius);

        [DispId(12)]
        void create3DARC(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] startP,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] endP,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] normal,
            double radius);

        [DispId(13)]
        void create3DBend(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] startP_circle,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] endP_circle,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] normal_circle,
            double radius_circle,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] normal_startP,
            double radius_bend);

        [DispId(14)]
        void createTranslationBody(
            UInt32 nrPolygonPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] polygon2DCoordinates_xy,
            double length,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] originXYZ,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] left_xyz,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] up_xyz,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] direction_xyz);

        /// <summary>
        /// Numbered 100, apart from the geometry calls 1 to 14, so new geometry members can take
        /// numbers from 15 upward without clashing.
        /// </summary>
        [DispId(100)]
        void redraw_scene(); // enforce HiCAD update of 3D scene
    }


    /// <summary>
    /// ClassInterfaceType.None keeps COM from generating a class interface, so clients reach the
    /// methods only through the explicit dual interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("DCB94387-FB43-4A6C-9345-808D79CE27A6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ITalverio2HiCADInterface2016))]
    public class TalverioInterface2016 : ITalverio2HiCADInterface2016
    {
        /// <summary>
        /// Hidden from COM; the handler receives the method name as a string and every argument
        /// boxed into an object array, so doubles and UInt32 counts arrive as boxed values it must
        /// cast back.
        /// </summary>
        [ComVisible(false)]
        public delegate void ExecFunctionHandler(string name, params object[] args);

        /// <summary>
        /// Shared by every instance of the class; null means no handler is attached and every
        /// forwarding method throws.
        /// </summary>
        private static ExecFunctionHandler ExecFunction;
        public static event ExecFunctionHandler ExecFunctionEvent
        {
            add
            {
                // Reads the current list, combines it with the new handler, and installs the
                // result only if the field still holds the list that was read. If another thread
                // changed it first, CompareExchange returns the newer list and the loop retries;
                // with two simultaneous adds, one wins and the other recombines onto the winner's
                // list, so neither handler is lost.
                ExecFunctionHandler handler = ExecFunction;
                ExecFunctionHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    ExecFunctionHandler newHandler = (ExecFunctionHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ExecFunction, newHandler, oldHandler);
                } while (handler != oldHandler);
            }
            remove
            {
                ExecFunctionHandler handler = ExecFunction;
                ExecFunctionHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    // Delegate.Remove drops the last matching occurrence and leaves the list
                    // unchanged if the handler is absent; removing the only handler yields null,
                    // after which calls throw again.
                    ExecFunctionHandler newHandler = (ExecFunctionHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ExecFunction, newHandler, oldHandler);
                } while (handler != oldHandler);
            }
        }

        [DispId(1)]
        public void createPoint(double x, double y, double z)
        {
            // Failing here turns a call with no host handler into an error the COM caller sees,
            // instead of a call that silently does nothing.
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // The string is the key the handler dispatches on, so it must match what the handler
            // expects, not just the C# method name.
            ExecFunction("createPoint", x, y, z);
        }

        [DispId(2)]
        public void createPoints(UInt32 nrPoints, double[] xyzCoords)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // The count and the array are handed over as they arrived; nothing here checks the
            // array length against nrPoints.
            ExecFunction("createPoints", nrPoints, xyzCoords);
        }

        [DispId(3)]
        public void createLine(
            double x0,
            double y0,
            double z0,
            double x1,
            double y2,
            double z3)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // The six values are forwarded in parameter order, start point first and end point
            // second, so the handler reads them positionally.
            ExecFunction("createLine", x0, y0, z0, x1, y2, z3);
        }

        [DispId(4)]
        public void createPolyline(UInt32 nrPoints, double[] coordinates)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            ExecFunction("createPolyline", nrPoints, coordinates);
        }

        [DispId(5)]
        public void createCircle(
            double[] center,    // DBL_ARRAY3 castable type
            double radius,      // m
            double[] normal)    // DBL_ARRAY3 castable type
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Center and normal stay as arrays while radius is a single value, so the handler
            // receives three arguments, not seven.
            ExecFunction("createCircle", center, radius, normal);
        }

        [DispId(6)]
        public void createPolygon(
            UInt32 nrPoints,
            double[] coordinates)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Same shape as createPolyline, a count followed by a flat coordinate array, told
            // apart only by the name string.
            ExecFunction("createPolygon", nrPoints, coordinates);
        }

        [DispId(7)]
        public void createSphere(
            double x,       // x coordinate of center in 3D, m
            double y,
            double z,
            double radius)  // radius in m
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            ExecFunction("createSphere", x, y, z, radius);
        }

        [DispId(8)]
        public void create3DBox(
            double[] originXYZ, // DBL_ARRAY3 castable type
            double[] xAxis, // DBL_ARRAY3 castable type
            double[] yAxis, // DBL_ARRAY3 castable type
            double[] zAxis) // DBL_ARRAY3 castable type
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Four arrays are forwarded in the order origin, x, y, z axis, which the handler must
            // read in that same order.
            ExecFunction("create3DBox", originXYZ, xAxis, yAxis, zAxis);
        }

        [DispId(9)]
        public void createCylinder(
            double x0,
            double y0,
            double z0,
            double x1,
            double y1,
            double z1,
            double radius)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // The axis end points come first and the radius last, giving seven positional
            // arguments.
            ExecFunction("createCylinder", x0, y0, z0, x1, y1, z1, radius);
        }

        [DispId(10)]
        public void create3DQuadMesh(
            UInt32 nrPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] coordinates,
            UInt32 nrQuads,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)]int[] quadIndices)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Both counts are forwarded next to their arrays, so the handler gets four arguments
            // in the order points, coordinates, quads, indices.
            ExecFunction("create3DQuadMesh", nrPoints, coordinates, nrQuads, quadIndices);
        }

        [DispId(11)]
        public void create3DFlexTube(
            UInt32 nrPoints,
            double[] centerCoordinates,
            double radius)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // The centre line points and a single radius are forwarded; the array's length is not
            // checked against nrPoints here.
            ExecFunction("create3DFlexTube", nrPoints, centerCoordinates, radius);
        }

        [DispId(12)]
        public void create3DARC(
            double[] startP,
            double[] endP,
            double[] normal,
            double radius)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Three point arrays followed by the radius make four positional arguments.
            ExecFunction("create3DARC", startP, endP, normal, radius);
        }

        [DispId(13)]
        public void create3DBend(
            double[] startP_circle,
            double[] endP_circle,
            double[] normal_circle,
            double radius_circle,
            double[] normal_startP,
            double radius_bend)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Six arguments interleave arrays and radii, and the handler must read them in exactly
            // this order.
            ExecFunction("create3DBend", startP_circle, endP_circle, normal_circle, radius_circle, normal_startP, radius_bend);
        }

        [DispId(14)]
        public void createTranslationBody(
            UInt32 nrPolygonPoints,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] polygon2DCoordinates_xy,
            double length,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] originXYZ,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] left_xyz,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] up_xyz,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]double[] direction_xyz)
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Seven arguments are forwarded; the 2D polygon array comes second and the four frame
            // arrays follow the length.
            ExecFunction("createTranslationBody", nrPolygonPoints, polygon2DCoordinates_xy, length, originXYZ, left_xyz, up_xyz, direction_xyz);
        }

        [DispId(100)]
        public void redraw_scene()
        {
            if (ExecFunction == null)
                throw new InvalidOperationException("No function handler attached");

            // Passes no arguments, so the handler receives an empty params array rather than null.
            ExecFunction("redraw_scene");
        }

        /// <summary>
        /// Normally, the class [TalverioInterface2016] is decorated with attributes that force the Outprocess Server to start for the "CLSID". 
        /// When starting as a singleton (such as HiCAD) this functionality needs to be suppressed.
        /// </summary>
        public static void RegisterSingleton()
        {
            // Registers a class factory for this running process, so COM clients get objects from
            // it instead of starting a new server. MultipleUse lets one registration serve any
            // number of clients, and the returned cookie is kept for unregistering.
            _cookie = new RegistrationServices().RegisterTypeForComClients(
                typeof(TalverioInterface2016),
                RegistrationClassContext.LocalServer | RegistrationClassContext.RemoteServer,
                RegistrationConnectionType.MultipleUse);
        }

        public static void UnregisterSingleton()
        {
            // Needs the cookie stored by RegisterSingleton, so it only undoes a registration made
            // earlier in the same process.
            new RegistrationServices().UnregisterTypeForComClients(_cookie);
        }

        /// <summary>
        /// Written by RegisterSingleton and read by UnregisterSingleton; it is static, so a second
        /// RegisterSingleton call overwrites the earlier cookie.
        /// </summary>
        private static int _cookie;

        /// <summary>
        /// Overrides the COM Registry key settings for the identified class.
        /// Removes any InprocServer32 key, sets the LocalServer32 key to point to the current file path.
        /// </summary>
        /// <param name="t">Class to configure. Must have a GUID attribute specified.</param>
        [ComRegisterFunction]
        public static void COMRegister(Type t)
        {
            // DeleteSubKeyTree throws when the key does not exist, and the catch swallows that so
            // registration goes on to write LocalServer32.
            try
            {
                // COM components run from out of process must not be InprocServer32
                Registry.ClassesRoot.DeleteSubKeyTree(String.Format("CLSID\\{{{0}}}\\InprocServer32", t.GUID));
            }
            catch
            {
                // Subkey might not be present
            }

            // The tripled braces in the format string give literal braces around the GUID,
            // producing CLSID\{guid}\LocalServer32. CreateSubKey opens the key if it already
            // exists.
            using (RegistryKey rk = Registry.ClassesRoot.CreateSubKey(String.Format("CLSID\\{{{0}}}\\LocalServer32", t.GUID)))
            {
                // Starts from the folder of the running assembly and steps one level up, so an
                // assembly at dir\sub\x.dll points the key at the executable in dir.
                string codebase = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\hicad.exe");
                // Collapses the ".." segment so the registry holds an absolute path without
                // relative parts.
                codebase = Path.GetFullPath(codebase);
                // An empty name sets the key's default value, which is where COM reads the
                // server's command line.
                rk.SetValue("", codebase);
            }
        }

        /// <summary>
        /// Removes any overrides on the COM Registry key settings for the identified class.
        /// </summary>
        /// <param name="t">Class to undo configuration for. Must have a GUID attribute specified.</param>
        [ComUnregisterFunction]
        public static void COMUnregister(Type t)
        {
            try
            {
                // Only LocalServer32 is removed; the InprocServer32 key deleted during
                // registration is not put back.
                Registry.ClassesRoot.DeleteSubKeyTree(String.Format("CLSID\\{{{0}}}\\LocalServer32", t.GUID));
            }
            catch
            {
                // Subkey might not be present
            }
        }
    }
}
