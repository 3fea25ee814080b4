// Stand-in for the standalone file browser plug-in (SFB): the save dialog is the host's console
// (not the real plug-in).
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Prints the title and reads the chosen path as the next line of standard input; "" (cancelled)
        /// for an empty line or the end of input.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            Console.WriteLine("SaveFilePanel " + title);
            return Console.In.ReadLine()?.Trim() ?? "";
        }
    }
}
