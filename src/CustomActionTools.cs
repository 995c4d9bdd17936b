/*
 * Finds 3ds Max cuix files and edits their text in place with regular expressions, and also loads
 * embedded text resources. CollectMaxCuixPaths builds candidate UI folders,
 * CollectFilesByExtension turns them into a file list, and RemoveText and InsertText rewrite each
 * file in that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dorvara.Plugins.Autodesk
{
    public static class CustomActionTools
    {
        public delegate void Logger(string format, params object[] arguments);

        /// <summary>
        /// The name is prefixed with the assembly name unless it already starts with it; for
        /// assembly "Asm", "ui.txt" becomes "Asm.ui.txt". Returns null when no such resource
        /// exists, and decodes as UTF-8 by default.
        /// </summary>
        public static string LoadEmbeddedResource(string path, Encoding encoding = null)
        {
            string assemblyName = typeof(CustomActionTools).Assembly.GetName().Name;
            if (!path.StartsWith(assemblyName))
                path = assemblyName + "." + path;

            using (var stream = typeof(CustomActionTools).Assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    return null;
                using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The extension is a search pattern such as "*.cuix"; missing directories are skipped,
        /// only the top level of each is searched, and a path listed twice yields its files twice.
        /// </summary>
        public static List<string> CollectFilesByExtension(IEnumerable<string> paths, string extension)
        {
            List<string> files = new List<string>();
            foreach (string path in paths)
                if (Directory.Exists(path))
                    foreach (string file in Directory.EnumerateFiles(path, extension))
                        files.Add(file);
            return files;
        }

        public static void InsertText(Logger logger, List<string> files, string beforePattern, string value)
        {
            // Singleline lets "." match newlines, so the pattern can span lines.
            Regex beforeRegex = new Regex(beforePattern, RegexOptions.Compiled | RegexOptions.Singleline);

            foreach (string file in files)
            {
                string content = File.ReadAllText(file);
                // Only the first match counts; files without one are left unwritten.
                Match before = beforeRegex.Match(content);
                if (before.Success)
                {
                    // The value goes in at the match's start, so the matched text now follows it.
                    content = content.Insert(before.Index, value);
                    if (logger != null)
                        logger("Adding to file " + file);
                    File.WriteAllText(file, content);
                }
            }
        }

        public static void RemoveText(Logger logger, List<string> files, string pattern)
        {
            Regex regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.Singleline);

            foreach (string file in files)
            {
                string content = File.ReadAllText(file);
                // Every match is removed, so a file holding two copies keeps none.
                if (regex.IsMatch(content))
                {
                    content = regex.Replace(content, string.Empty);
                    if (logger != null)
                        logger("Removing from file " + file);
                    File.WriteAllText(file, content);
                }
            }
        }

        public static IList<string> CollectMaxCuixPaths(int maxVersion, string maxRoot)
        {
            // Keeps only folders named like "en-US" that also contain a UI subfolder.
            Regex languagePattern = new Regex("^[a-z]{2}-[A-Z]{2}$");
            string[] languages;
            try
            {
                languages = (from directory in Directory.EnumerateDirectories(maxRoot)
                             select Path.GetFileName(directory)
                                 into name
                                 where languagePattern.Match(name).Success
                                 where Directory.Exists(Path.Combine(maxRoot, name, "UI"))
                                 select name).ToArray();
            }
            catch (ArgumentException exception)
            {
                // Rethrows with maxRoot appended to the message; other exceptions, such as a
                // missing root, pass through unchanged.
                throw new ArgumentException(exception.Message + Environment.NewLine + maxRoot, exception);
            }
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax");
            int bits = Environment.Is64BitProcess ? 64 : 32;

            List<string> paths = new List<string>();
            foreach (string language in languages)
            {
                string uiRoot = Path.Combine(maxRoot, language, "UI");
                // Install folders are added unchecked; CollectFilesByExtension skips any that do
                // not exist.
                paths.Add(uiRoot);
                paths.Add(Path.Combine(uiRoot, "Workspaces"));

                // For version 2020 in a 64-bit process with language en-US this is
                // ...\Autodesk\3dsMax\2020 - 64bit\enu\en-US\UI\Workspaces, added only if present.
                string userUi = Path.Combine(appData, $"{maxVersion} - {bits}bit", "enu", language, "UI", "Workspaces");
                if (Directory.Exists(userUi))
                {
                    paths.Add(userUi);
                    paths.Add(Path.Combine(userUi, "usersave"));
                }
            }
            return paths;
        }
    }
}
