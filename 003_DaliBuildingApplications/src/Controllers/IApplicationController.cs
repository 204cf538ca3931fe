/*
 * Three-step lifecycle contract for an application controller: Initialise, Run, Shutdown.
 */
namespace DaliBuilding.Applications.Controllers
{
    public interface IApplicationController
    {
        void Initialise();
        void Run();
        void Shutdown();
    }
}
