// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.OnlineUI
{
    public interface IOnlineUIServices
    {
    }
}
