/*
 * Runs Program against a postbox folder built in a fresh temporary current directory, then checks
 * the output file named in the call. One test checks that .egml files are gathered under a
 * GATHERED_DATA root, with the extension matched case-insensitively, root files before subfolder
 * files, and no DTD fetched; the other checks that Main and Execute return -1 on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace EgCollector.Tests
{
    // One class, since the current directory is shared by the whole process.
    public class ProgramTests
    {
        /// <summary>
        /// Every test gets its own new random directory, so relative paths such as postbox and
        /// tmp.xml start out empty.
        /// </summary>
        private static void EnterTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        [Fact]
        public void GathersRootChildrenFilesBeforeSubfolders()
        {
            EnterTempDir();
            Directory.CreateDirectory("postbox/sub");
            File.WriteAllText("postbox/one.egml", "<r><a/></r>");
            File.WriteAllText("postbox/TWO.EGML", "<r><b/></r>");
            File.WriteAllText("postbox/skip.txt", "<r><x/></r>");
            // The DTD does not exist, so fetching it would fail.
            File.WriteAllText("postbox/sub/dtd.egml", "<!DOCTYPE r SYSTEM \"missing.dtd\"><r><c/></r>");

            Assert.Equal(0, Program.Execute("tmp.xml"));
            XElement root = XDocument.Load("tmp.xml").Root;
            string[] names = root.Elements().Select(e => e.Name.LocalName).ToArray();
            Assert.Equal("GATHERED_DATA", root.Name.LocalName);
            // The first two names are sorted because the order of files within one folder is not
            // fixed; c must still come third.
            Assert.Equal(new[] { "a", "b", "c" }, names.Take(2).OrderBy(n => n).Concat(names.Skip(2)));
        }

        [Fact]
        public void MissingPostboxOrMalformedFileReturnsMinusOne()
        {
            EnterTempDir();
            // Through Main: the status is handed on and the error reported.
            StringWriter error = new StringWriter();
            Console.SetError(error);
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(-1, main.Invoke(null, new object[] { new string[0] }));
            Assert.NotEqual("", error.ToString());

            Directory.CreateDirectory("postbox");
            File.WriteAllText("postbox/bad.egml", "<r><a></r>");
            // The unclosed a element makes the file unparsable, and the FileMode.Open below needs
            // tmp.xml to exist even after this failure.
            Assert.Equal(-1, Program.Execute("tmp.xml"));
            // The output file is released.
            File.Open("tmp.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
