// Stand-in for the HiCAD API's ISD.CAD.Interface: calls into the host.
using System;

namespace ISD.CAD.Interface
{
    public static class SystemCallbacks
    {
        /// <summary>
        /// Runs the action at once on the calling thread.
        /// </summary>
        public static void Call(Action action)
        {
            action();
        }
    }
}
