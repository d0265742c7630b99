/*
 * Registers or unregisters the plugin assembly for COM by running regasm.exe. It picks the 32- or
 * 64-bit framework directory to match the bitness of hicad.exe, one directory above this program.
 * Main checks hicad.exe, regasm.exe and the plugin dll in turn, printing a message and returning 1
 * at the first one that is missing. It then runs regasm with /tlb and returns regasm's exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RegisterCOMPlugin
{
    class Program
    {
        private const string InterfaceName = "TalverioPluginIF2015";

        static int Usage()
        {
            string filename = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine(filename + " to register the script interface.");
            Console.WriteLine(filename + " /u to unregister the script interface.");
            Console.WriteLine("All files including " + filename + " must reside in HiCAD's plugin directory (exe\\Plugins).");
            return 0;
        }

        static int Main(string[] args)
        {
            // The argument is stripped of spaces, dashes and slashes first, so "/?", "-?" and "?"
            // all show the usage text.
            if (args.Length == 1 && args[0].Trim(' ', '-', '/').StartsWith("?"))
                return Usage();

            // Any other argument, no argument, or more than one argument means register.
            bool unregister = (args.Length == 1 && args[0].Trim(' ', '-', '/').StartsWith("u"));
            try
            {
                // get path of this exe: hicad home dir (Plugins sub dir)
                string mydir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // examine HiCAD.exe: is 64 or 32 bit
                string hicadexe = Path.Combine(mydir, "..\\hicad.exe");
                if (!File.Exists(hicadexe))
                {
                    Console.WriteLine("hicad.exe not found at " + hicadexe);
                    return 1;
                }
                // A null result, meaning an unrecognised machine type, is treated as 32-bit.
                bool is64 = PEHeader.Is64Bit(hicadexe) == true;

                //Windows\Microsoft.NET\Framework|Framework64\v4.0.30319
                string regasmdir = RuntimeEnvironment.GetRuntimeDirectory().ToLowerInvariant();
                if (is64 && regasmdir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) == -1)
                    regasmdir = regasmdir.Replace("framework", "framework64");
                // This is the reverse case: a 32-bit HiCAD with this process running from
                // framework64 switches back to the 32-bit regasm.
                if (!is64 && regasmdir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) != -1)
                    regasmdir = regasmdir.Replace("framework64", "framework");
                string regasmexe = Path.Combine(regasmdir, "regasm.exe");
                if (!File.Exists(regasmexe))
                {
                    Console.WriteLine("regasm.exe not found at " + regasmexe);
                    return 1;
                }

                // get address of plugin dll
                string pluginloc = Path.Combine(mydir, InterfaceName + ".dll");
                if (!File.Exists(pluginloc))
                {
                    Console.WriteLine(InterfaceName + ".dll not found at " + pluginloc);
                    return 1;
                }

                // call regasm.exe with correct parameter
                string param = "\"" + mydir + "\\" + InterfaceName + ".dll\"";
                // With unregister, "/unregister" comes before the quoted dll path. The quotes keep
                // a path containing spaces as one argument.
                var regasmprocinfo = new ProcessStartInfo(regasmexe, "/tlb " + (unregister ? "/unregister " + param : param));
                regasmprocinfo.UseShellExecute = false;
                var regasmproc = Process.Start(regasmprocinfo);
                // ExitCode can only be read after the process has exited, so the wait has to come
                // first.
                regasmproc.WaitForExit();
                int result = regasmproc.ExitCode;
                if (result != 0)
                    Console.WriteLine("regasm error " + result);
                else
                {
                    Console.WriteLine(string.Format("{0} successfully {1} in {2} mode.", InterfaceName, unregister ? "unregistered" : "registered", is64 ? "64 bit" : "32 bit"));
                }

                // A result of 0 means success; any other value is regasm's own error code.
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, such as an unreadable hicad.exe or a failed process start, is
                // printed and returns 1.
                Console.WriteLine("Error: " + ex.ToString());
                return 1;
            }
        }
    }
}
