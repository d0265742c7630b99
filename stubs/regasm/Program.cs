// Stand-in for regasm.exe, the .NET Framework tool that registers an assembly's COM classes.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RegAsm
{
    class Program
    {
        // Called by the register tools as: regasm /tlb [/unregister] "path"; no type library is exported.
        static int Main(string[] args)
        {
            try
            {
                bool unregister = Array.IndexOf(args, "/unregister") >= 0;
                Assembly assembly = Assembly.LoadFrom(args[args.Length - 1]);
                foreach (Type t in assembly.GetExportedTypes())
                {
                    var visible = t.GetCustomAttribute<ComVisibleAttribute>() ?? assembly.GetCustomAttribute<ComVisibleAttribute>();
                    // The .NET Framework regasm registers a class only if it has a public
                    // parameterless constructor; this stub has no such check.
                    if (!t.IsClass || t.IsAbstract || visible?.Value == false)
                        continue;
                    string clsid = string.Format(@"CLSID\{{{0}}}", t.GUID);
                    if (unregister)
                    {
                        CallUserFunction(t, typeof(ComUnregisterFunctionAttribute));
                        bool empty;
                        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid))
                        {
                            key.DeleteSubKeyTree("InprocServer32", false);
                            key.DeleteValue("", false);
                            empty = key.SubKeyCount + key.ValueCount == 0;
                        }
                        // The class key stays while entries not written here (a class's own) remain.
                        if (empty)
                            Registry.ClassesRoot.DeleteSubKey(clsid);
                        continue;
                    }
                    // The .NET Framework regasm also writes a ProgId key and the ThreadingModel
                    // and RuntimeVersion values under InprocServer32; this stub writes none of
                    // them.
                    using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid))
                    using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                    {
                        key.SetValue("", t.FullName);
                        server.SetValue("", "mscoree.dll");
                        server.SetValue("Class", t.FullName);
                        server.SetValue("Assembly", assembly.FullName);
                    }
                    CallUserFunction(t, typeof(ComRegisterFunctionAttribute));
                }
                Console.WriteLine("Types " + (unregister ? "un" : "") + "registered successfully");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RegAsm : error : " + ex.Message);
                return 100;
            }
        }

        static void CallUserFunction(Type t, Type attribute)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.IsDefined(attribute))
                    m.Invoke(null, new object[] { t });
        }
    }
}
