/*
 * Declares a public class in the repository namespace that has no members.
 */
namespace Dali.Repository
{
    public class ControllerRepository
    {
        
    }
}
