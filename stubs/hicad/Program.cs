// Stand-in for hicad.exe, the HiCAD host program: the register tools only read its PE header.
namespace HiCAD
{
    class Program
    {
        static void Main()
        {
        }
    }
}
