/*
 * Registers or unregisters the plugin interface DLL as a COM component by running regasm. It finds
 * hicad.exe one directory above its own, and that program's PE machine type picks the 32-bit or
 * 64-bit framework directory whose regasm.exe is used. The exit code is 0 after printing usage,
 * regasm's own exit code after a run, and 1 when a required file is missing or an exception is
 * caught.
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
        /// <summary>
        /// This name gives both the DLL file name and the success message.
        /// </summary>
        private const string InterfaceName = "TalverioPluginIF2021";

        static int Usage()
        {
            string me = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine(me + " to register the script interface.");
            Console.WriteLine(me + " /u to unregister the script interface.");
            Console.WriteLine("All files including " + me + " must reside in HiCAD's plugin directory (exe\\Plugins).");
            return 0;
        }

        static int Main(string[] args)
        {
            // The check needs exactly one argument, trimmed of spaces, dashes and slashes, so "?",
            // "/?" and "-?" all print usage.
            if (args.Length == 1 && args[0].Trim(new char[]{' ', '-', '/'}).StartsWith("?"))
                return Usage();
            // After trimming, any lone argument starting with lowercase "u" unregisters, such as
            // "/u" or "-unregister". "/U" and all other input register.
            bool doUnregister = args.Length == 1 && args[0].Trim(new char[]{' ', '-', '/'}).StartsWith("u");
            int rc;
            try
            {
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The plugin directory is expected to sit directly beneath HiCAD's program
                // directory.
                string hicadPath = Path.Combine(pluginDir, "..\\hicad.exe");
                if (!File.Exists(hicadPath))
                {
                    Console.WriteLine("hicad.exe not found at " + hicadPath);
                    return 1;
                }
                // A null result from Is64Bit falls through to the 32-bit choice.
                bool is64bit = false;
                bool? is64bitOrNull = PEHeader.Is64Bit(hicadPath);
                if (is64bitOrNull.HasValue)
                    is64bit = is64bitOrNull == true;
                // Lowercasing lets the lowercase Replace calls match. For example,
                // "...\framework\<version>\" becomes "...\framework64\<version>\" when hicad.exe
                // is 64-bit, and the reverse happens for 32-bit.
                string frameworkDir = RuntimeEnvironment.GetRuntimeDirectory().ToLowerInvariant();
                if (is64bit && frameworkDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) == -1)
                    frameworkDir = frameworkDir.Replace("framework", "framework64");
                if (!is64bit &&frameworkDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) != -1) 
                    frameworkDir = frameworkDir.Replace("framework64", "framework");

                // The regasm used matches hicad.exe's bitness, not the bitness of this process.
                string regasmPath = Path.Combine(frameworkDir, "regasm.exe");
                if (!File.Exists(regasmPath))
                {
                    Console.WriteLine("regasm.exe not found at " + regasmPath);
                    return 1;
                }
                string asmPath = Path.Combine(pluginDir, InterfaceName + ".dll");
                
                if(!File.Exists(asmPath))
                {
                    Console.WriteLine("TalverioPluginIF2021.dll not found at " + asmPath);
                    return 1;
                }
                // The quotes keep a plugin path containing spaces as one regasm argument.
                string comPath = "\"" + pluginDir + "\\TalverioPluginIF2021.dll\"";

                // /tlb also exports and registers a type library. With /unregister, regasm removes
                // the registration instead.
                ProcessStartInfo start = new ProcessStartInfo(regasmPath, "/tlb " + (doUnregister ? "/unregister " + comPath : comPath));
                // regasm is started directly rather than through the shell, so it shares this
                // console.
                start.UseShellExecute = false;
                Process proc = Process.Start(start);
                // The wait is needed so that ExitCode is available.
                proc.WaitForExit();
                rc = proc.ExitCode;
                if (rc != 0)
                    Console.WriteLine("regasm error " + rc);
                else
                    Console.WriteLine(string.Format(InterfaceName + " successfully {0} in {1} mode.", doUnregister ? "unregistered" : "registered", is64bit ? "64 bit" : "32 bit"));
            }
            catch (Exception ex)
            {
                // The full exception text is printed, and the error is reported through exit code
                // 1.
                Console.WriteLine("Error: " + ex.ToString());
                rc = 1;
            }
            return rc;
        }

    }
}
