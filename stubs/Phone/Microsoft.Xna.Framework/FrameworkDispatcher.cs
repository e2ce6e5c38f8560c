// Stand-in for XNA's FrameworkDispatcher: there is no XNA message pump to run, so Update does nothing.
namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
        }
    }
}
