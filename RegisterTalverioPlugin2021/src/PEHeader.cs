/*
 * Reads the machine-type field from a Windows PE executable's header and reduces it to a 64-bit,
 * 32-bit or unknown answer. GetMachineType follows the offset stored at 0x3C to the PE signature
 * and reads the two bytes after it. Is64Bit maps that value onto a nullable flag.
 */
using System.IO;

namespace RegisterCOMPlugin
{
    /// <summary>
    /// Values of the PE/COFF header's Machine field. The field is read as a raw ushort, so values
    /// not listed here can still come back from GetMachineType.
    /// </summary>
    public enum NativeMachineType : ushort
    {
        IMAGE_FILE_MACHINE_UNKNOWN = 0x0,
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
        /// <summary>
        /// BinaryReader reads little-endian, matching the PE layout. A file too short for either
        /// seek target makes ReadInt32 or ReadUInt32 throw EndOfStreamException to the caller
        /// instead of returning UNKNOWN.
        /// </summary>
        public static NativeMachineType GetMachineType(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var br = new BinaryReader(stream))
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ms680313
                // 3Ch » signature to the location of the PE file header.
                const int signatureOffset = 0x3C;

                // PE files begin with the string "PE\0\0".
                const uint expectedSignature = 0x00004550;

                stream.Seek(signatureOffset, SeekOrigin.Begin);
                // This Int32 is the file offset of the "PE\0\0" signature.
                int signatureLocation = br.ReadInt32();

                stream.Seek(signatureLocation, SeekOrigin.Begin);
                if (br.ReadUInt32() != expectedSignature)
                    return NativeMachineType.IMAGE_FILE_MACHINE_UNKNOWN;

                // The Machine field is the first ushort of the COFF header, directly after the
                // 4-byte signature.
                return (NativeMachineType)br.ReadUInt16();
            }
        }
        
        /// <summary>
        /// Returns null for UNKNOWN, including a missing signature, and for every machine type
        /// other than the three listed below.
        /// </summary>
        public static bool? Is64Bit(string path)
        {
            NativeMachineType mt = GetMachineType(path);
            switch(mt)
            {
                case NativeMachineType.IMAGE_FILE_MACHINE_IA64:
                case NativeMachineType.IMAGE_FILE_MACHINE_AMD64:
                    return true;
                case NativeMachineType.IMAGE_FILE_MACHINE_I386:
                    return false;
            }
            return null;
        }
    }
}
