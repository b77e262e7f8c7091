/*
 * Holds the directory that Right.LoadAssembly searches first, set through Right.SetUserPath.
 */
namespace Torrerix.CrossTalk.Right
{
    public static class Global
    {
        public static string UserPath;
    }
}
