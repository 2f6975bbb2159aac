// Stand-in for the native file dialog package (SFB, StandaloneFileBrowser): it prints the title and
// the extensions on standard output and reads the chosen path as one line of standard input. An
// empty line or the end of input is Cancel. Not the package's code.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions) => Extensions = filterExtensions;
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            OpenFilePanel(title, directory, new[] { new ExtensionFilter("", extension) }, multiselect);

        /// <summary>The chosen path, or an empty array on Cancel.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string path = Ask(title, extensions.SelectMany(e => e.Extensions).ToArray());
            return path == "" ? new string[0] : new[] { path };
        }

        /// <summary>The chosen path, or an empty string on Cancel.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            Ask(title, extension);

        static string Ask(string title, params string[] extensions)
        {
            Console.WriteLine($"{title} [{string.Join(", ", extensions)}]");
            return Console.ReadLine() ?? "";
        }
    }
}
