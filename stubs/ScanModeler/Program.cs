// Stand-in for the Scan Modeler, the scanning program that writes geometry messages into the shared memory.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using shmemwrapper;

namespace ScanModeler
{
  public static class Program
  {
    public const int TimeoutMilliseconds = 5000;

    // ScanModeler <kind> <numbers...>; a quadmesh gives its points, then "/", then its indices.
    public static int Main(string[] args)
    {
      try
      {
        PROTO_CMD_DATA_NAMES kind = args.Length == 0 ? 0 : Enum.GetValues(typeof(PROTO_CMD_DATA_NAMES)).Cast<PROTO_CMD_DATA_NAMES>()
          .FirstOrDefault(k => k != 0 && KindName(k) == args[0].ToLowerInvariant());
        if (kind == 0)
          throw new ArgumentException("usage: ScanModeler <kind> <numbers...>; kinds: "
            + string.Join(" ", Enum.GetValues(typeof(PROTO_CMD_DATA_NAMES)).Cast<PROTO_CMD_DATA_NAMES>().Where(k => k != 0).Select(KindName)));
        int slash = Array.IndexOf(args, "/");
        string[] doubles = args.Skip(1).Take((slash < 0 ? args.Length : slash) - 1).ToArray();
        string[] uints = slash < 0 ? new string[0] : args.Skip(slash + 1).ToArray();
        Send(kind, doubles.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(),
          uints.Select(s => uint.Parse(s, CultureInfo.InvariantCulture)).ToArray());
        return 0;
      }
      catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException || e is TimeoutException)
      {
        Console.Error.WriteLine(e.Message);
        return 1;
      }
    }

    // The enum name without "NEW_", its id and underscores, in lower case: NEW_QUAD_MESH_13 gives quadmesh.
    public static string KindName(PROTO_CMD_DATA_NAMES kind)
    {
      string name = kind.ToString();
      return name.Substring(0, name.LastIndexOf('_')).Replace("NEW_", "").Replace("_", "").ToLowerInvariant();
    }

    // Writes one message after waiting up to TimeoutMilliseconds for the one before it to be consumed.
    public static void Send(PROTO_CMD_DATA_NAMES kind, double[] numbers, uint[] indices)
    {
      if (SharedMemoryLayout.PayloadOffset + 8L * numbers.Length + 4L * indices.Length > SharedMemoryLayout.Capacity)
        throw new ArgumentException("message larger than the shared memory");
      using (MemoryMappedFile file = SharedMemoryLayout.Open())
      using (MemoryMappedViewAccessor view = file.CreateViewAccessor())
      {
        Stopwatch waited = Stopwatch.StartNew();
        while (view.ReadInt32(SharedMemoryLayout.WaitingOffset) != 0)
        {
          if (waited.ElapsedMilliseconds > TimeoutMilliseconds)
            throw new TimeoutException("the message before was not consumed within " + TimeoutMilliseconds + " ms");
          Thread.Sleep(10);
        }
        view.Write(SharedMemoryLayout.IdOffset, (int)kind);
        view.Write(SharedMemoryLayout.DoubleCountOffset, numbers.Length);
        view.Write(SharedMemoryLayout.UintCountOffset, indices.Length);
        view.WriteArray(SharedMemoryLayout.PayloadOffset, numbers, 0, numbers.Length);
        view.WriteArray(SharedMemoryLayout.PayloadOffset + 8L * numbers.Length, indices, 0, indices.Length);
        Thread.MemoryBarrier();
        view.Write(SharedMemoryLayout.WaitingOffset, 1);
      }
    }
  }
}
