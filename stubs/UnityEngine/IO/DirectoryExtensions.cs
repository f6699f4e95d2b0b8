// Stand-in for Directory.CreateDirectory(string, DirectorySecurity) of the engine's .NET profile, which net10.0 lacks.
using System.IO;
using System.Security.AccessControl;

namespace UnityEngine
{
    public static class DirectoryExtensions
    {
        extension(Directory)
        {
            // The access rules are not applied: they are a Windows notion.
            public static DirectoryInfo CreateDirectory(string path, DirectorySecurity directorySecurity) => Directory.CreateDirectory(path);
        }
    }
}
