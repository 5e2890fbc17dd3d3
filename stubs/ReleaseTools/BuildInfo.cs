// Stand-in for the release tools' BuildInfo, which can't be had here: BuildDateTime is the build
// time of the add-in's assembly (the assembly that asks), read from the last write time of its file.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ReleaseTools.Helpers
{
    public static class BuildInfo
    {
        public static DateTime BuildDateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string location = Assembly.GetCallingAssembly().Location;
                return string.IsNullOrEmpty(location) ? DateTime.MinValue : File.GetLastWriteTime(location);
            }
        }
    }
}
