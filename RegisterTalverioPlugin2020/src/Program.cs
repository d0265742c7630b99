/*
 * Registers or unregisters a COM type library that sits next to this program, using the regasm.exe
 * whose bitness matches the hicad.exe one folder above. Main checks the command line and the
 * needed files, then asks PEHeader.Is64Bit for that executable's architecture, which is read from
 * the machine field of its PE header. It then rewrites the current runtime directory to the 32- or
 * 64-bit framework folder and runs regasm with /tlb. Regasm's exit code becomes the program's exit
 * code; missing files and exceptions return 1.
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
        const string InterfaceName = "TalverioPluginIF2020";

        /// <summary>
        /// Returns 0, so asking for help counts as a successful run.
        /// </summary>
        static int Usage()
        {
            string asmName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine(asmName + " to register the script interface.");
            Console.WriteLine(asmName + " /u to unregister the script interface.");
            Console.WriteLine("All files including " + asmName + " must reside in HiCAD's plugin directory (exe\\Plugins).");
            return 0;
        }

        static int Main(string[] args)
        {
            // Only a lone argument is inspected, after trimming spaces, dashes and slashes, so
            // "?", "-?" and "/?" all show help; two or more arguments fall through to
            // registration.
            if ((args.Length == 1) && args[0].Trim(new char[] { ' ', '-', '/' }).StartsWith("?"))
                return Usage();

            // The match is case-sensitive: "/u" or "-uninstall" unregisters, but "/U" trims to "U"
            // and registers.
            bool unregister = (args.Length == 1) && args[0].Trim(new char[] { ' ', '-', '/' }).StartsWith("u");

            try
            {
                string ownDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var hicadExe = Path.Combine(ownDir, @"..\hicad.exe");
                if (!File.Exists(hicadExe))
                {
                    Console.WriteLine("hicad.exe not found at " + hicadExe);
                    return 1;
                }

                // Is64Bit gives null for unlisted machine types or a file without the PE marker;
                // comparing with true turns null into false, so such files get the 32-bit
                // framework.
                var is64Bit = PEHeader.Is64Bit(hicadExe) == true;

                // The path is lowercased because the IndexOf checks ignore case but the Replace
                // calls do not; for a 64-bit target, "...\framework\v4.0.30319\" becomes
                // "...\framework64\v4.0.30319\".
                string regAsmDir = RuntimeEnvironment.GetRuntimeDirectory().ToLowerInvariant();
                if (is64Bit && regAsmDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) == -1)
                    regAsmDir = regAsmDir.Replace("framework", "framework64");
                // For a 32-bit target under a 64-bit runtime, the folder is mapped back, so
                // "framework64" becomes "framework".
                if (!is64Bit && regAsmDir.IndexOf("framework64", StringComparison.OrdinalIgnoreCase) != -1)
                    regAsmDir = regAsmDir.Replace("framework64", "framework");

                var regAsmExe = Path.Combine(regAsmDir, "regasm.exe");
                if (!File.Exists(regAsmExe))
                {
                    Console.WriteLine("regasm.exe not found at " + regAsmExe);
                    return 1;
                }


                var theAssembly = Path.Combine(ownDir, $"{InterfaceName}.dll");

                if (!File.Exists(theAssembly))
                {
                    Console.WriteLine($"{InterfaceName}.dll not found at " + theAssembly);
                    return 1;
                }

                // The path is wrapped in quotes so that a plugin directory containing spaces stays
                // one regasm argument.
                string qTheAssembly = $"\"{ownDir}\\{InterfaceName}.dll\"";
                // Example arguments are /tlb /unregister "<dir>\TalverioPluginIF2020.dll" when
                // unregistering, or /tlb "<dir>\TalverioPluginIF2020.dll" when registering.
                ProcessStartInfo regAsmStartInfo = new ProcessStartInfo(regAsmExe, "/tlb " + (unregister ? "/unregister " + qTheAssembly : qTheAssembly))
                {
                    UseShellExecute = false
                };
                Process regAsm = Process.Start(regAsmStartInfo);
                // ExitCode can only be read after the process has ended, so the wait must come
                // first.
                regAsm.WaitForExit();
                int exitCode = regAsm.ExitCode;
                if (exitCode != 0)
                    Console.WriteLine("regasm error " + exitCode);
                else
                    Console.WriteLine($"{InterfaceName} successfully {(unregister ? "unregistered" : "registered")} in {(is64Bit ? "64 bit" : "32 bit")} mode.");
                return exitCode;
            }
            catch (Exception e)
            {
                // Errors such as a truncated hicad.exe, where the header reads run past the end of
                // the file, end up here.
                Console.WriteLine("Error: " + e.ToString());
                return 1;
            }
        }
    }

    public class PEHeader
    {
        /// <summary>
        /// Opens the file read-only and lets other readers share it, so a running executable can
        /// still be inspected.
        /// </summary>
        public static NativeMachineType GetMachineType(string path)
        {
            using (FileStream fis = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BinaryReader ir = new BinaryReader(fis))
            {
                // The file starts with the "MS-DOS Stub", whose last four bytes are the 
                // file offset of the actual portable executable ("PE") header.
                // Jump to that last field, then jump to the header.
                var peOffset = 0x3c;
                fis.Seek(peOffset, SeekOrigin.Begin);
                // A wrong or negative offset makes Seek or the next read throw, and the caller
                // handles that.
                int headerOffset = ir.ReadInt32();
                fis.Seek(headerOffset, SeekOrigin.Begin);

                // The PE structure is described here:
                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms680547(v=vs.85).aspx
                // Check for "PE\0\0", marking this as a PE format executable.
                uint headerMarker = ir.ReadUInt32();
                // A missing marker yields UNKNOWN rather than an exception, and Is64Bit maps
                // UNKNOWN to null.
                if (headerMarker != 0x00004550)
                    return NativeMachineType.IMAGE_FILE_MACHINE_UNKNOWN;

                // https://en.wikibooks.org/wiki/Windows_Programming/Portable_Executable summarizes the contents of PE files.
                // https://docs.microsoft.com/en-us/windows/desktop/sysinfo/image-file-machine-constants has details of the values.
                //
                // Check field for architecture, which is indicated by a 16-bit
                // value next in the header.
                return (NativeMachineType)ir.ReadUInt16();
            }
        }

        /// <summary>
        /// IA64 and AMD64 give true and I386 gives false; every other machine type, including ARM,
        /// gives null.
        /// </summary>
        public static bool? Is64Bit(string path)
        {
            NativeMachineType mt = GetMachineType(path);
            switch (mt)
            {
                case NativeMachineType.IMAGE_FILE_MACHINE_IA64:
                case NativeMachineType.IMAGE_FILE_MACHINE_AMD64:
                    return true;
                case NativeMachineType.IMAGE_FILE_MACHINE_I386:
                    return false;
                default:
                    return null;
            }
        }
    }

    // https://docs.microsoft.com/en-us/windows/desktop/sysinfo/image-file-machine-constants
    public enum NativeMachineType : ushort
    {
        /// <summary>
        /// GetMachineType casts the raw 16-bit field without checking it, so values not listed here
        /// still come through as unnamed members.
        /// </summary>
        IMAGE_FILE_MACHINE_UNKNOWN = 0x0000,
        IMAGE_FILE_MACHINE_AM33 = 0x01d3,
        IMAGE_FILE_MACHINE_AMD64 = 0x8664,
        IMAGE_FILE_MACHINE_ARM = 0x01c0,
        IMAGE_FILE_MACHINE_EBC = 0x0ebc,
        IMAGE_FILE_MACHINE_I386 = 0x014c,
        IMAGE_FILE_MACHINE_IA64 = 0x0200,
        IMAGE_FILE_MACHINE_M32R = 0x9041,
        IMAGE_FILE_MACHINE_MIPS16 = 0x0266,
        IMAGE_FILE_MACHINE_MIPSFPU = 0x0366,
        IMAGE_FILE_MACHINE_MIPSFPU16 = 0x0466,
        IMAGE_FILE_MACHINE_POWERPC = 0x01f0,
        IMAGE_FILE_MACHINE_POWERPCFP = 0x01f1,
        IMAGE_FILE_MACHINE_R4000 = 0x0166,
        IMAGE_FILE_MACHINE_SH3 = 0x01a2,
        IMAGE_FILE_MACHINE_SH3DSP = 0x01a3,
        IMAGE_FILE_MACHINE_SH4 = 0x01a6,
        IMAGE_FILE_MACHINE_SH5 = 0x01a8,
        IMAGE_FILE_MACHINE_THUMB = 0x01c2,
        IMAGE_FILE_MACHINE_WCEMIPSV2 = 0x0169,
    }
}
