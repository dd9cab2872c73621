// Stand-in for the Unity engine (see README.md): the console log goes to standard output and error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
