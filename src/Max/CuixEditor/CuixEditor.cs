using System.Collections.Generic;

namespace Dorvara.Plugins.Autodesk.Max.CuixEditor
{
    /// <summary>
    /// Static entry points that edit every cuix file found for one 3ds Max version under the given
    /// install root.
    /// </summary>
    public class CuixEditor
    {
        /// <summary>
        /// Removes any text matching the remove pattern and then adds the specified toolbar content into the cuix files.
        /// </summary>
        public static void AddToolbar(int maxVersion, string maxRoot, string removePattern, string insertBeforePattern, string text)
        {
            // A no-op logger, so the file edits report nothing here.
            CustomActionTools.Logger logger = (format, arguments) => { };            

            List<string> files = CustomActionTools.CollectFilesByExtension(CustomActionTools.CollectMaxCuixPaths(maxVersion, maxRoot), "*.cuix");
            // Removal runs before insertion, so a toolbar already present is dropped first and
            // running the installer twice leaves one copy, provided removePattern matches the
            // inserted text.
            CustomActionTools.RemoveText(logger, files, removePattern);
            CustomActionTools.InsertText(logger, files, insertBeforePattern, text);
        }

        /// <summary>
        /// Removes any text matching "pattern" from any cuix file for the given 3ds Max version.
        /// </summary>
        public static void RemoveToolbar(int maxVersion, string maxRoot, string removePattern)
        {
            CustomActionTools.Logger logger = (format, arguments) => { };

            List<string> files = CustomActionTools.CollectFilesByExtension(CustomActionTools.CollectMaxCuixPaths(maxVersion, maxRoot), "*.cuix");
            CustomActionTools.RemoveText(logger, files, removePattern);
        }

    }
}
