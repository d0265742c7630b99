/*
 * Registers or unregisters a COM type library DLL by running regasm.exe for the bitness that
 * matches hicad.exe in the parent folder. Main reads the command-line argument, checks that
 * hicad.exe exists and asks PEHeader for the machine type in its PE header. It then rewrites the
 * runtime directory to point at framework or framework64. After checking that regasm and the DLL
 * exist, it runs regasm with /tlb, waits for it and returns its exit code; missing files or
 * exceptions return 1.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace RegisterCOMPlugin
{
    class Program
    {
        const string InterfaceName = "TalverioPluginIF2019";

        static int Usage()
        {
            var myName = Path.GetFileName( Assembly.GetExecutingAssembly().Location );
            Console.WriteLine( myName + " to register the script interface." );
            Console.WriteLine( myName + " /u to unregister the script interface." );
            Console.WriteLine( "All files including " + myName + " must reside in HiCAD's plugin directory (exe\\Plugins)." );
            return 0;
        }

        static int Main( string[] args )
        {
            // Trim strips leading and trailing spaces, dashes and slashes, so "/?", "-?" and "?"
            // all show usage. Only a lone argument is checked, and usage exits with 0.
            if ( args.Length == 1 && args[0].Trim( ' ', '-', '/' ).StartsWith( "?" ) )
                return Usage();

            // Any lone argument starting with a lowercase "u" after trimming, such as "/u" or
            // "-unregister", selects unregistration. StartsWith here is case-sensitive, so "/U"
            // registers.
            bool unregister = ( args.Length == 1 && args[0].Trim( ' ', '-', '/' ).StartsWith( "u" ) );

            try
            {
                var currentFolder = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                // Must find out what version we are... Check if hicad.exe is 32 or 64, and
                // use the proper registration tool accordingly.
                var hicad = Path.Combine( currentFolder, "..\\hicad.exe" );
                if ( !File.Exists( hicad ) )
                {
                    Console.WriteLine( "hicad.exe not found at " + hicad );
                    return 1;
                }

                // Is64Bit gives null for unrecognized machine types, and comparing with true turns
                // null into false, so such a file is handled as 32 bit.
                bool hicad64 = ( PEHeader.Is64Bit( hicad ) == true );
                // Find the most suitable regasm to use.

                string frameworkDir = RuntimeEnvironment.GetRuntimeDirectory().ToLowerInvariant();
                if ( hicad64 && frameworkDir.IndexOf( "framework64", StringComparison.OrdinalIgnoreCase ) == -1 )
                {
                    frameworkDir = frameworkDir.Replace( "framework", "framework64" );
                }
                // For a 32-bit hicad the reverse swap is applied when this tool runs under the
                // 64-bit runtime.
                if ( !hicad64 && frameworkDir.IndexOf( "framework64", StringComparison.OrdinalIgnoreCase ) != -1 )
                {
                    frameworkDir = frameworkDir.Replace( "framework64", "framework" );
                }
                var regasm = Path.Combine( frameworkDir, "regasm.exe" );
                if ( !File.Exists( regasm ) )
                {
                    Console.WriteLine( "regasm.exe not found at " + regasm );
                    return 1;
                }

                var interfaceDLLPath = Path.Combine( currentFolder, InterfaceName + ".dll" );
                if ( !File.Exists( interfaceDLLPath ) )
                {
                    Console.WriteLine( InterfaceName + ".dll not found at " + interfaceDLLPath );
                    return 1;
                }

                // /tlb to register. Note the obligatory quotes around the file path to take care of blanks in the path.
                var regasmArgs = "/tlb " +
                    ( unregister ? ( "/unregister \"" + currentFolder + '\\' + InterfaceName + ".dll\"" ) : ( '"' + currentFolder + '\\' + InterfaceName + ".dll\"" ) );

                // With UseShellExecute off, regasm is started directly. WaitForExit blocks until
                // it ends, so its exit code can be reported and returned as this program's result.
                var proc = Process.Start( new ProcessStartInfo( regasm, regasmArgs ) { UseShellExecute = false } );
                proc.WaitForExit();
                var ret = proc.ExitCode;
                if ( ret != 0 )
                    Console.WriteLine( "regasm error " + ret.ToString() );
                else
                    Console.WriteLine( string.Format( "TalverioPluginIF2019 successfully {0} in {1} mode.", (unregister?"unregistered":"registered"), ( hicad64 ? "64 bit" : "32 bit" ) ) );
                return ret;
            }
            catch ( Exception e )
            {
                Console.WriteLine( "Error: " + e.ToString() );
                return 1;
            }
        }
    }

    public enum NativeMachineType : ushort
    {
        IMAGE_FILE_MACHINE_UNKNOWN = 0,
        IMAGE_FILE_MACHINE_AM33 = 0x1d3,
        IMAGE_FILE_MACHINE_AMD64 = 0x8664,
        IMAGE_FILE_MACHINE_ARM = 0x1c0,
        IMAGE_FILE_MACHINE_EBC = 0xebc,
        IMAGE_FILE_MACHINE_I386 = 0x14c,
        IMAGE_FILE_MACHINE_IA64 = 0x200,
        IMAGE_FILE_MACHINE_M32R = 0x9041,
        IMAGE_FILE_MACHINE_MIPS16 = 0x266,
        IMAGE_FILE_MACHINE_MIPSFPU = 0x366,
        IMAGE_FILE_MACHINE_MIPSFPU16 = 0x466,
        IMAGE_FILE_MACHINE_POWERPC = 0x1f0,
        IMAGE_FILE_MACHINE_POWERPCFP = 0x1f1,
        IMAGE_FILE_MACHINE_R4000 = 0x166,
        IMAGE_FILE_MACHINE_SH3 = 0x1a2,
        IMAGE_FILE_MACHINE_SH3DSP = 0x1a3,
        IMAGE_FILE_MACHINE_SH4 = 0x1a6,
        IMAGE_FILE_MACHINE_SH5 = 0x1a8,
        IMAGE_FILE_MACHINE_THUMB = 0x1c2,
        IMAGE_FILE_MACHINE_WCEMIPSV2 = 0x169
    }

    public class PEHeader
    {
        // Returns true if 64, false if 32, null if undetermined.

        public static NativeMachineType GetMachineType( string path )
        {
            // The DOS header holds, at offset 0x3c, the file offset of the PE signature. The
            // 16-bit machine field follows that 4-byte signature. A short or unreadable file
            // throws, and Main catches it.
            using ( var stream = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read ) )
            using ( var reader = new BinaryReader( stream ) )
            {
                stream.Seek( 0x3c, SeekOrigin.Begin );
                Int32 peOffset = reader.ReadInt32();
                stream.Seek( peOffset, SeekOrigin.Begin );
                UInt32 peHead = reader.ReadUInt32();
                if ( peHead != 0x00004550 ) // "PE/0/0" can be found in any PE file.
                    return NativeMachineType.IMAGE_FILE_MACHINE_UNKNOWN;
                // The cast does not check the value, so numbers outside the enum pass through
                // unchanged and Is64Bit maps them to null.
                var machineType = (NativeMachineType)reader.ReadUInt16();
                return machineType;
            }
        }
        public static bool? Is64Bit( string path )
        {
            var machineType = GetMachineType( path );
            // I386 maps to false, IA64 and AMD64 map to true, and every other value, including
            // UNKNOWN for a bad signature, falls through to null.
            switch ( machineType )
            {
            case NativeMachineType.IMAGE_FILE_MACHINE_I386:
                return false;
            case NativeMachineType.IMAGE_FILE_MACHINE_IA64:
            case NativeMachineType.IMAGE_FILE_MACHINE_AMD64:
                return true;
            }
            return null; // Unknown
        }
    }
}
