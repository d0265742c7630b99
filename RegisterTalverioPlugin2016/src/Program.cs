/*
 * Registers or unregisters the TalverioPluginIF2016 library for HiCAD by running regasm with /tlb
 * against it. Main looks for hicad.exe one directory above its own and reads its PE header to
 * choose the 32- or 64-bit .NET Framework directory. It then checks that regasm and the DLL exist,
 * runs regasm and passes regasm's exit code back as its own.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace RegisterCOMPlugin
{
    class Program
    {
        private const string InterfaceName = "TalverioPluginIF2016";

        static int Usage()
        {
            string proc = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine(proc + " to register the script interface.");
            Console.WriteLine(proc + " /u to unregister the script interface.");
            Console.WriteLine("All files including " + proc + " must reside in HiCAD's plugin directory (exe\\Plugins).");
            return 0;
        }

        static int Main(string[] args)
        {

            // Leading and trailing spaces, dashes and slashes are trimmed, so "/?", "-?" and "?"
            // all show usage; with any other argument count the tool registers.
            if (args.Length == 1 && args[0].Trim(' ', '-', '/').StartsWith("?"))
                return Usage();

            // "/u", "-u" and "/unregister" all select unregistration, since only the first
            // remaining character is tested.
            bool unregister = args.Length == 1 && args[0].Trim(' ', '-', '/').StartsWith("u");
            try
            {
                // directory where this assembly lives
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // full path to hicad.exe
                string hicadPath = Path.Combine(dir, @"..\hicad.exe");
                if (!File.Exists(hicadPath))
                {
                    Console.WriteLine("hicad.exe not found at " + hicadPath);
                    return 1;
                }

                // A null result for an unrecognised machine type counts as 32 bit.
                bool hicad64bit = PEHeader.Is64Bit(hicadPath) == true;

                // path to regasm.exe
                string netDir = RuntimeEnvironment.GetRuntimeDirectory().ToLowerInvariant();
                // The path was lowercased first because Replace is case-sensitive; for example
                // "...\framework\..." becomes "...\framework64\..." so regasm matches HiCAD's
                // bitness.
                if (hicad64bit && netDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) == -1)
                    netDir = netDir.Replace("framework", "framework64");

                if (!hicad64bit && netDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) != -1)
                    netDir = netDir.Replace("framework64", "framework");

                string regasmPath = Path.Combine(netDir, @"regasm.exe");
                if (!File.Exists(regasmPath))
                {
                    Console.WriteLine("regasm.exe not found at " + regasmPath);
                    return 1;
                }

                // path to our DLL
                string dllPath = Path.Combine(dir, @"TalverioPluginIF2016.dll");
                if (!File.Exists(dllPath))
                {
                    Console.WriteLine("TalverioPluginIF2016.dll not found at " + dllPath);
                    return 1;
                }

                // The path is quoted so a plugin directory containing spaces reaches regasm as one
                // argument.
                string ourDll = "\"" + dir + "\\TalverioPluginIF2016.dll\"";
                ProcessStartInfo startInfo = new ProcessStartInfo(regasmPath, "/tlb" + (unregister ? " /unregister " + ourDll : " " + ourDll));

                // With shell execution off, regasm runs directly in this console, so its output
                // appears here.
                startInfo.UseShellExecute = false;
                Process regasm = Process.Start(startInfo);
                regasm.WaitForExit();
                int result = regasm.ExitCode;

                if (result != 0)
                    Console.WriteLine("regasm error " + result.ToString());
                else
                {
                    string bitmode = hicad64bit ? "64 bit" : "32 bit";
                    string info = string.Format("{0} successfully {1} in {2} mode.",
                        InterfaceName, unregister ? "unregistered" : "registered", bitmode);
                    
                    Console.WriteLine(info);
                }

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.ToString());
                // Any exception, for example from the PE read or from starting regasm, is printed
                // and reported as exit code 1.
                return 1;
            }
        }
    }
}
