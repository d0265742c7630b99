// Stand-in for the HiCAD API's ISD.Scripting: the scripting context of the running host.
using ISD.CAD.Contexts;

namespace ISD.Scripting
{
    public static class ScriptBase
    {
        public static UnconstrainedContext BaseContext { get; } = new UnconstrainedContext();
    }
}
