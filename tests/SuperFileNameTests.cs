/*
 * Exercises SuperFileName, which keeps a file path together with its place relative to a label
 * file and resolves it with GetActualName. Each test gets its own temporary root folder, which the
 * constructor creates and Dispose deletes. MakeFile puts real files under that root so path
 * resolution has files to find. The tests cover saving under a new label, moving a label with its
 * folder, the converter's text form, connection strings kept verbatim, and the name shown to
 * users.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace MELVEBEX.Tests
{
    public class SuperFileNameTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "sfn-" + Guid.NewGuid().ToString("N"));

        public SuperFileNameTests() { Directory.CreateDirectory(root); }
        public void Dispose() { Directory.Delete(root, true); }

        /// <summary>
        /// Joins the parts under root, creates any missing folders, writes one character so the
        /// file exists, and returns the full path.
        /// </summary>
        string MakeFile(params string[] parts)
        {
            string file = Path.Combine(root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            return file;
        }

        [Fact]
        public void SaveAsToAnotherFolderKeepsTheFileFoundFromTheNewLabel()
        {
            string oldLabel = Path.Combine(root, "a", "label.wdf");
            string newLabel = Path.Combine(root, "b", "label.wdf");
            string image = MakeFile("a", "logo.png");

            // What DoSaveFile does: the actual name under the old label, made relative to the new.
            var before = new SuperFileName(oldLabel, image);
            // With the labels in root\a and root\b, the stored relative part becomes
            // ..\a\logo.png, which is the first '|'-separated field of the text form.
            var after = new SuperFileName(newLabel, before.GetActualName(oldLabel));

            Assert.Equal(".." + Path.DirectorySeparatorChar + "a" + Path.DirectorySeparatorChar + "logo.png",
                after.ToString().Split('|')[0]);
            Assert.Equal(image, after.GetActualName(newLabel));
        }

        [Fact]
        public void LabelMovedWithItsFileUsesTheCopyBesideIt()
        {
            string image = MakeFile("a", "img", "logo.png");
            var name = new SuperFileName(Path.Combine(root, "a", "label.wdf"), image);

            // Folder copied elsewhere: the file beside the label wins over the old path.
            string copy = MakeFile("c", "img", "logo.png");
            // The same relative path img\logo.png, resolved from root\c, exists there, so that
            // copy is returned.
            Assert.Equal(copy, name.GetActualName(Path.Combine(root, "c", "label.wdf")));

            // Label alone moved: the old absolute file is still used.
            Assert.Equal(image, name.GetActualName(Path.Combine(root, "d", "label.wdf")));
        }

        [Fact]
        public void TextFormRoundTripsThroughItsConverter()
        {
            string label = Path.Combine(root, "a", "label.wdf");
            string image = MakeFile("a", "logo.png");
            var name = new SuperFileName(label, image);

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(SuperFileName));
            string text = converter.ConvertToInvariantString(name);
            var read = (SuperFileName)converter.ConvertFromInvariantString(text);

            // A CompareTo result of 0 shows that the parsed value matches the original.
            Assert.Equal(0, read.CompareTo(name));
            Assert.Equal(image, read.AbsoluteName);
            Assert.Equal(image, read.GetActualName(label));
        }

        [Fact]
        public void ConnectionStringIsKeptAsGiven()
        {
            const string odbc = "DSN=Labels;DBQ=C:\\data\\a.mdb;UID=admin";
            var name = new SuperFileName(Path.Combine(root, "label.wdf"), odbc);

            // The whole text form equals the input, so nothing relative or '|'-separated is added.
            Assert.Equal(odbc, name.ToString());
            Assert.Equal(odbc, name.GetActualName(Path.Combine(root, "label.wdf")));
            Assert.Equal(odbc, SuperFileName.Parse(name.ToString()).AbsoluteName);
        }

        [Fact]
        public void ShownNameIsRelativeOnlyInsideTheLabelFolder()
        {
            string label = Path.Combine(root, "a", "label.wdf");
            string inside = MakeFile("a", "img", "logo.png");
            string outside = MakeFile("b", "logo.png");

            Assert.Equal("." + Path.DirectorySeparatorChar + "img" + Path.DirectorySeparatorChar + "logo.png",
                SuperFileName.GetShownName(label, inside));
            // A file outside the label's folder, or any file when the label name is empty, is
            // shown by its absolute path.
            Assert.Equal(outside, SuperFileName.GetShownName(label, outside));
            Assert.Equal(outside, SuperFileName.GetShownName(string.Empty, outside));
        }
    }
}
