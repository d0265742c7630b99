using System.IO;
using System.IO.MemoryMappedFiles;

namespace shmemwrapper
{
  // One message at a time, in a file-backed map shared by one writer and one reader:
  //   int32 waiting flag (offset 0): 1 while a message waits; the writer sets it last, the reader clears it
  //   int32 message id   (offset 4): a PROTO_CMD_DATA_NAMES value
  //   int32 double count (offset 8), int32 uint count (offset 12): the payload length
  //   payload (offset 16): the doubles, then the uints
  public static class SharedMemoryLayout
  {
    public const int WaitingOffset = 0;
    public const int IdOffset = 4;
    public const int DoubleCountOffset = 8;
    public const int UintCountOffset = 12;
    public const int PayloadOffset = 16;
    public const long Capacity = 16 << 20;

    public static readonly string FilePath = Path.Combine(Path.GetTempPath(), "PRIVELOR_command_channel.shm");

    // Opens the file (creating it when missing, at full size) so that other processes can open it too.
    public static MemoryMappedFile Open()
    {
      FileStream stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
      if (stream.Length < Capacity)
        stream.SetLength(Capacity);
      return MemoryMappedFile.CreateFromFile(stream, null, Capacity, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, false);
    }
  }
}
