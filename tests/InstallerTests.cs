/*
 * Drives the cuix editor the way an installer would, against a fake 3ds Max root and user data
 * folder under a fresh temp directory. The constructor aims XDG_DATA_HOME at that directory before
 * computing the user workspace path. Layout then places cuix files where the editor should and
 * should not act. The toolbar tests compare file contents before and after the calls, the other
 * tests check path collection, embedded resource loading and logging, and Dispose deletes the
 * whole temp tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvara.Plugins.Autodesk.Max.CuixEditor;
using Xunit;

namespace Dorvara.Plugins.Autodesk.Tests
{
    /// <summary>
    /// Calls the library as an installer would, on a made-up 3ds Max install root in a temp folder.
    /// One class, so the tests that point XDG_DATA_HOME (LocalApplicationData) at it run one at a time.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        const string Marker = "</CUIWindows>";
        /// <summary>
        /// Has no regex metacharacters, so as a remove pattern it matches exactly itself.
        /// </summary>
        const string Toolbar = "<Window name=\"Dorvara\"/>";
        /// <summary>
        /// Inserting before the marker turns this into "&lt;CUIWindows&gt;" + Toolbar + Marker.
        /// </summary>
        const string Original = "<CUIWindows>" + Marker;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty temp root.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory().FullName;
        readonly string maxRoot;
        readonly string userUi;

        public InstallerTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            maxRoot = Path.Combine(root, "Max");
            // Example: in a 64-bit process the folder is "2017 - 64bit", the layout version 2017
            // is expected to use.
            userUi = Path.Combine(root, "Autodesk", "3dsMax", $"2017 - {(Environment.Is64BitProcess ? 64 : 32)}bit", "enu", "en-US", "UI", "Workspaces");
        }

        public void Dispose()
        {
            // Deletes recursively, taking the fake install and user folders with it.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Joins the parts into one path, creates the missing parent folders, writes the content
        /// and returns the path.
        /// </summary>
        static string Cuix(string content, params string[] path)
        {
            string file = Path.Combine(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>
        /// Lays out the cuix files that the editor must change, and beside them those it must leave alone.
        /// </summary>
        (string[] Edited, string[] Untouched) Layout()
        {
            string ui = Path.Combine(maxRoot, "en-US", "UI");
            // Adds a second language folder beside en-US; the de-DE copy below must still stay
            // untouched.
            Directory.CreateDirectory(Path.Combine(maxRoot, "de-DE"));
            string[] edited =
            {
                Cuix(Original, ui, "MaxStartUI.cuix"),
                Cuix(Original, ui, "Workspaces", "Default.cuix"),
                Cuix(Original, userUi, "Mine.cuix"),
                Cuix(Original, userUi, "usersave", "Saved.cuix"),
            };
            // Each untouched file shows a case left out: no marker, a UI folder outside the
            // language tree, the other language, and a folder one level below Workspaces.
            string[] untouched =
            {
                Cuix("no marker", ui, "Plain.cuix"),
                Cuix(Original, maxRoot, "Fonts", "UI", "Fonts.cuix"),
                Cuix(Original, userUi.Replace("en-US", "de-DE"), "German.cuix"),
                Cuix(Original, ui, "Workspaces", "Deeper", "Deep.cuix"),
            };
            return (edited, untouched);
        }

        [Fact]
        public void AddToolbarTwiceLeavesOneCopyJustBeforeTheMarker()
        {
            var (edited, untouched) = Layout();
            // Snapshot of the untouched files, to prove afterwards that no call rewrote them.
            string[] before = Array.ConvertAll(untouched, File.ReadAllText);

            CuixEditor.AddToolbar(2017, maxRoot, Toolbar, Marker, Toolbar);
            // The second call must not leave a second copy.
            CuixEditor.AddToolbar(2017, maxRoot, Toolbar, Marker, Toolbar);

            Assert.All(edited, file => Assert.Equal("<CUIWindows>" + Toolbar + Marker, File.ReadAllText(file)));
            Assert.Equal(before, Array.ConvertAll(untouched, File.ReadAllText));
        }

        [Fact]
        public void RemoveToolbarLeavesTheRestOfEachFile()
        {
            var (edited, untouched) = Layout();
            string[] before = Array.ConvertAll(untouched, File.ReadAllText);
            CuixEditor.AddToolbar(2017, maxRoot, Toolbar, Marker, Toolbar);
            // Puts copies outside the CUIWindows block too, so removal must take every match, not
            // only the inserted one.
            File.WriteAllText(edited[0], Toolbar + Original + Toolbar);

            CuixEditor.RemoveToolbar(2017, maxRoot, Toolbar);

            Assert.All(edited, file => Assert.Equal(Original, File.ReadAllText(file)));
            Assert.Equal(before, Array.ConvertAll(untouched, File.ReadAllText));
        }

        [Fact]
        public void CollectMaxCuixPathsListsTheUserFoldersOnlyWhenTheyExist()
        {
            string ui = Path.Combine(maxRoot, "en-US", "UI");
            string file = Cuix(Original, ui, "MaxStartUI.cuix");

            // With no user folder yet, only the install's UI folder and its Workspaces subfolder
            // are listed, in that order.
            IList<string> paths = CustomActionTools.CollectMaxCuixPaths(2017, maxRoot);
            Assert.Equal(new[] { ui, Path.Combine(ui, "Workspaces") }, paths);
            // Workspaces is still empty, so the single cuix file is the one found.
            Assert.Equal(new[] { file }, CustomActionTools.CollectFilesByExtension(paths, "*.cuix"));

            // Once the user folder exists, it and its usersave subfolder are listed, though
            // usersave itself was never created.
            Directory.CreateDirectory(userUi);
            Assert.Equal(new[] { ui, Path.Combine(ui, "Workspaces"), userUi, Path.Combine(userUi, "usersave") },
                CustomActionTools.CollectMaxCuixPaths(2017, maxRoot));
        }

        [Fact]
        public void CollectMaxCuixPathsNamesAMalformedRoot()
        {
            // A null character makes the root invalid; the message must end with a line break and
            // that root.
            var exception = Assert.Throws<ArgumentException>(() => CustomActionTools.CollectMaxCuixPaths(2017, "bad\0root"));
            Assert.EndsWith(Environment.NewLine + "bad\0root", exception.Message);
        }

        [Fact]
        public void LoadEmbeddedResourceReadsTheToolbarByShortAndFullName()
        {
            // Climbs from the test output folder back to the source copy of the embedded toolbar.
            string toolbar = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../src/Max/CuixEditor/Toolbar.xml"));

            Assert.Equal(toolbar, CustomActionTools.LoadEmbeddedResource("Max.CuixEditor.Toolbar.xml"));
            Assert.Equal(toolbar, CustomActionTools.LoadEmbeddedResource("Dorvara.Plugins.Autodesk.Max.CuixEditor.Toolbar.xml"));
            // A missing resource yields null rather than an exception.
            Assert.Null(CustomActionTools.LoadEmbeddedResource("Max.CuixEditor.Missing.xml"));
        }

        [Fact]
        public void InsertAndRemoveTextTellTheLoggerOfEachFileWritten()
        {
            string hit = Cuix(Original, root, "Hit.cuix");
            string miss = Cuix("no marker", root, "Miss.cuix");
            DateTime written = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A fixed old write time; if it stays unchanged, neither call wrote the file without
            // the marker.
            File.SetLastWriteTimeUtc(miss, written);
            var heard = new List<string>();
            CustomActionTools.Logger logger = (format, arguments) => heard.Add(string.Format(format, arguments));
            var files = new List<string> { hit, miss };

            CustomActionTools.InsertText(logger, files, Marker, Toolbar);
            CustomActionTools.RemoveText(logger, files, Toolbar);

            // Only the file that held the marker is reported, once per call.
            Assert.Equal(new[] { "Adding to file " + hit, "Removing from file " + hit }, heard);
            Assert.Equal(written, File.GetLastWriteTimeUtc(miss));
        }
    }
}
