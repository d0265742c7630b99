/*
 * Reads the machine field from a Windows PE image's COFF header to tell whether an executable
 * targets 64-bit or 32-bit x86. GetMachineType follows the DOS header's pointer to the PE
 * signature and reads the 16-bit value after it. Is64Bit turns that value into true, false or
 * null.
 */
using System;
using System.IO;

namespace RegisterCOMPlugin
{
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
        static public NativeMachineType GetMachineType(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var br = new BinaryReader(fs))
            {
                // Offset 0x3c in the DOS header holds the 32-bit file offset of the PE signature.
                fs.Seek(0x3c, SeekOrigin.Begin);
                Int32 peOffset = br.ReadInt32();
                fs.Seek(peOffset, SeekOrigin.Begin);
                UInt32 peHead = br.ReadUInt32();

                // The Machine field directly follows the 4-byte signature, so a file without this
                // signature gets UNKNOWN instead of a misread value.
                if (peHead != 0x00004550) // "PE\0\0", little-endian
                    return NativeMachineType.IMAGE_FILE_MACHINE_UNKNOWN;

                // The cast does not check the value, so a number with no name in the enum passes
                // through unchanged.
                return (NativeMachineType) br.ReadUInt16();
            }
        }

        /// <summary>
        /// Only AMD64 and IA64 give true and only I386 gives false; every other machine value,
        /// including UNKNOWN, gives null.
        /// </summary>
        static public bool? Is64Bit(string path)
        {
            switch (GetMachineType(path))
            {
                case NativeMachineType.IMAGE_FILE_MACHINE_AMD64:
                case NativeMachineType.IMAGE_FILE_MACHINE_IA64:
                    return true;

                case NativeMachineType.IMAGE_FILE_MACHINE_I386:
                    return false;
            }
            return null; // other value
        }
    }

}
