using System;
using Dorvara.Plugins.Autodesk.Max.CuixEditor;

namespace Dorvara.Plugins.Autodesk.Example
{
    /// <summary>
    /// Does an installer's part: adds the embedded toolbar to, or removes it from, every cuix file
    /// of one 3ds Max version.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Matches the whole toolbar block and the line break after it.
        /// </summary>
        const string RemovePattern = "<Window name=\"Dorvara\".*?</Window>\\s*";

        public static int Main(string[] args)
        {
            if (args.Length != 3 || (args[0] != "install" && args[0] != "uninstall") || !int.TryParse(args[1], out int maxVersion))
            {
                Console.Error.WriteLine("usage: install|uninstall <maxVersion> <maxRoot>");
                return 2;
            }
            if (args[0] == "install")
                CuixEditor.AddToolbar(maxVersion, args[2], RemovePattern, "</CUIWindows>", CustomActionTools.LoadEmbeddedResource("Max.CuixEditor.Toolbar.xml"));
            else
                CuixEditor.RemoveToolbar(maxVersion, args[2], RemovePattern);
            return 0;
        }
    }
}
