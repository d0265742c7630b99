// Stand-in for the HiCAD API's ISD.Plugin: the interfaces a HiCAD plug-in and its host implement.
namespace ISD.Plugin
{
    public interface IPlugin
    {
    }

    public interface IPluginHost
    {
    }
}
