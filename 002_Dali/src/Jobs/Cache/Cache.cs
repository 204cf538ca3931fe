/*
 * An empty class with only a parameterless constructor; it holds no state.
 */
namespace Dali.Jobs.Cache
{
    public class Cache
    {
        public Cache() { }
    }
}
