/*
 * Finds the checkout root by walking up from the test binaries' base directory to the first folder
 * that holds DaliBuilding.sln, and builds paths under that folder.
 */
namespace DaliBuilding.Tests.Support
{
    using System;
    using System.IO;

    /// <summary>
    /// Paths in the checkout the tests run from.
    /// </summary>
    public static class Repository
    {
        /// <summary>
        /// Found once, when the class is first used, and shared by every later File call.
        /// </summary>
        public static readonly string Root = FindRoot();

        public static string File(params string[] parts)
        {
            return Path.Combine(Root, Path.Combine(parts));
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !System.IO.File.Exists(Path.Combine(dir.FullName, "DaliBuilding.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
