/*
 * Reads the machine field of a Windows PE image's COFF header and reduces it to a 64-bit, 32-bit
 * or unknown answer. GetMachineType follows the DOS header's pointer to the NT headers, checks the
 * signature and returns the raw machine code, and Is64Bit classifies that code.
 */
using System.IO;

namespace RegisterCOMPlugin
{
    // simplified version of 'enum IMAGE_FILE_MACHINE' 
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
        IMAGE_FILE_MACHINE_WCEMIPSV2 = 0x169,
    }

    public class PEHeader
    {
        public static NativeMachineType GetMachineType(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new BinaryReader(stream))
            {
                // Offset 60 (0x3C) holds e_lfanew, the 32-bit file offset of the NT headers.
                const int PE_POINTER_OFFSET = 60;
                const uint IMAGE_NT_SIGNATURE = 0x00004550;

                stream.Seek(PE_POINTER_OFFSET, SeekOrigin.Begin);

                int peOffset = reader.ReadInt32();

                stream.Seek(peOffset, SeekOrigin.Begin);
                uint peHead = reader.ReadUInt32();

                // A file whose bytes at that offset are not the PE signature yields UNKNOWN, but a
                // file too short for either read still throws from BinaryReader.
                if (peHead != IMAGE_NT_SIGNATURE)
                    return NativeMachineType.IMAGE_FILE_MACHINE_UNKNOWN;
                
                // The machine field is the first two bytes after the signature, so no further seek
                // is needed, and codes outside the enum are returned as the cast number.
                return (NativeMachineType)reader.ReadUInt16();
            }
        }

        public static bool? Is64Bit(string path)
        {
            var type = GetMachineType(path);
            switch (type)
            {
                case NativeMachineType.IMAGE_FILE_MACHINE_AMD64: //(x64) 0x8664	The x64 
                case NativeMachineType.IMAGE_FILE_MACHINE_IA64:  //(Itanium) 0x0200	The Intel 64 
                    return true;

                case NativeMachineType.IMAGE_FILE_MACHINE_I386: //(x86) 0x014c	The Intel 386 or later processors and compatible processors. 
                    return false;

                default:
                    // Any other machine type, including UNKNOWN from a failed signature check,
                    // gives null.
                    return null;
            }
        }
    }
}
