// Stand-in for the SimpleInjector.Packaging package, which is not to be had: its one interface,
// which a lighting package implements and a host runs on its container.
namespace SimpleInjector.Packaging
{
    public interface IPackage
    {
        void RegisterServices(Container container);
    }
}
