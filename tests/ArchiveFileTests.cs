/*
 * Tests ArchivePacControllerTags on its file paths alone: reading an XML manifest, writing it back
 * plain or with a password, writing simple name/type lists, and writing init-text and Optoscript
 * exports. Most tests start from ReadFixture, which writes sManifestXml to the per-instance
 * temporary folder and loads it. Every export therefore sees the same eleven rows, covering each
 * value kind with both ASCII and hex strings. Failures are checked both by ResultTypes value and
 * by the first Messages entry, and a failed read must leave no manifest behind.
 */
using System;
using System.IO;
using Jalvinix22ArchivePacControllerTags;
using Xunit;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// The archive's file jobs, which need no controller.
    /// </summary>
    public class ArchiveFileTests : IDisposable
    {
        /// <summary>
        /// A new folder per test case, since xUnit builds a new instance for each; Dispose removes
        /// it.
        /// </summary>
        internal readonly string sFolder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Shared with ArchiveControllerTests. Table rows appear once per element, each repeating
        /// tablelength with its own index. Strings use ascii for printable text or binhx for hex
        /// bytes, so Raw and Names[1] exercise the binary paths.
        /// </summary>
        internal const string sManifestXml =
            "<data>" +
            "<object tag=\"Count\" type=\"integer32\" value=\"42\" />" +
            "<object tag=\"Big\" type=\"integer64\" value=\"1234567890123\" />" +
            "<object tag=\"Level\" type=\"float32\" value=\"3.5e+000\" />" +
            "<object tag=\"Greeting\" type=\"stringvariable\" width=\"32\" ascii=\"Hello world\" />" +
            "<object tag=\"Raw\" type=\"stringvariable\" width=\"8\" binhx=\"01FF\" />" +
            "<object tag=\"Ints\" type=\"integer32table\" tablelength=\"2\" index=\"0\" value=\"7\" />" +
            "<object tag=\"Ints\" type=\"integer32table\" tablelength=\"2\" index=\"1\" value=\"-8\" />" +
            "<object tag=\"Longs\" type=\"integer64table\" tablelength=\"1\" index=\"0\" value=\"20\" />" +
            "<object tag=\"Reals\" type=\"float32table\" tablelength=\"1\" index=\"0\" value=\"2.5\" />" +
            "<object tag=\"Names\" type=\"stringtable\" width=\"16\" tablelength=\"2\" index=\"0\" ascii=\"alpha\" />" +
            "<object tag=\"Names\" type=\"stringtable\" width=\"16\" tablelength=\"2\" index=\"1\" binhx=\"0A\" />" +
            "</data>";

        internal string PathOf(string sName)
        {
            return Path.Combine(sFolder, sName);
        }

        /// <summary>
        /// Writes the fixture to fixture.xml and loads it into a new archive, asserting Success so
        /// a parse fault fails here rather than in the calling test.
        /// </summary>
        internal ArchivePacControllerTags ReadFixture()
        {
            File.WriteAllText(PathOf("fixture.xml"), sManifestXml);
            ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadXMLManifestFromFile(PathOf("fixture.xml"), null));
            return objArchive;
        }

        /// <summary>
        /// Removes the folder and every file the test case wrote.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        [Fact]
        public void XmlManifestWithPasswordIsEncryptedAndReadsBackEveryKind()
        {
            ArchivePacControllerTags objArchive = ReadFixture();
            // With a password, the written file must not contain a tag name in clear text.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToXmlManifestFile(PathOf("locked.xml"), "secret1"));
            Assert.DoesNotContain("Greeting", File.ReadAllText(PathOf("locked.xml")));

            ArchivePacControllerTags objReader = new ArchivePacControllerTags();
            // Reads back with the same password and writes without one, giving a plain file whose
            // rows can be checked as text.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objReader.ReadXMLManifestFromFile(PathOf("locked.xml"), "secret1"));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objReader.WriteDataToXmlManifestFile(PathOf("plain.xml"), null));
            string sPlain = File.ReadAllText(PathOf("plain.xml"));
            // Each kind survives the round trip: floats come back in the 3.50000000e+000 form, hex
            // strings stay hex, and table rows keep their index and length.
            Assert.Contains("tag=\"Count\" type=\"integer32\" value=\"42\"", sPlain);
            Assert.Contains("tag=\"Big\" type=\"integer64\" value=\"1234567890123\"", sPlain);
            Assert.Contains("tag=\"Level\" type=\"float32\" value=\"3.50000000e+000\"", sPlain);
            Assert.Contains("tag=\"Greeting\" type=\"stringvariable\" width=\"32\" ascii=\"Hello world\"", sPlain);
            Assert.Contains("tag=\"Raw\" type=\"stringvariable\" width=\"8\" binhx=\"01FF\"", sPlain);
            Assert.Contains("tag=\"Ints\" type=\"integer32table\" tablelength=\"2\" index=\"1\" value=\"-8\"", sPlain);
            Assert.Contains("tag=\"Longs\" type=\"integer64table\" tablelength=\"1\" index=\"0\" value=\"20\"", sPlain);
            Assert.Contains("tag=\"Reals\" type=\"float32table\" tablelength=\"1\" index=\"0\" value=\"2.50000000e+000\"", sPlain);
            Assert.Contains("tag=\"Names\" type=\"stringtable\" width=\"16\" tablelength=\"2\" index=\"0\" ascii=\"alpha\"", sPlain);
            Assert.Contains("tag=\"Names\" type=\"stringtable\" width=\"16\" tablelength=\"2\" index=\"1\" binhx=\"0A\"", sPlain);
        }

        [Fact]
        public void PasswordFaultsAreReported()
        {
            ArchivePacControllerTags objArchive = ReadFixture();
            // A three-character password is refused as too short, while the seven-character one on
            // the next line is accepted.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.PasswordTooShort, objArchive.WriteDataToXmlManifestFile(PathOf("short.xml"), "abc"));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToXmlManifestFile(PathOf("locked.xml"), "secret1"));

            ArchivePacControllerTags objReader = new ArchivePacControllerTags();
            // A wrong password on an encrypted file gives UserPasswordError, while a password
            // given for the unencrypted fixture gives PasswordError.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.UserPasswordError, objReader.ReadXMLManifestFromFile(PathOf("locked.xml"), "secret2"));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.PasswordError, objReader.ReadXMLManifestFromFile(PathOf("fixture.xml"), "secret1"));
            Assert.Equal(1, objReader.Messages.Count);
        }

        [Fact]
        public void SimpleManifestKeepsNamesAndTypes()
        {
            ArchivePacControllerTags objArchive = ReadFixture();
            // With a comma separator each entry is written as name,type; lines starting with an
            // apostrophe are not entries.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteSimpleManifest(PathOf("simple.txt"), ","));
            Assert.Contains("Ints,integer32table", File.ReadAllLines(PathOf("simple.txt")));

            ArchivePacControllerTags objReader = new ArchivePacControllerTags();
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objReader.ReadSimpleManifest(PathOf("simple.txt")));
            // Reading the list back and writing it with a semicolon keeps order and types, with
            // strings under their binary type names, Raw included.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objReader.WriteSimpleManifest(PathOf("again.txt"), ";"));
            Assert.Equal(new[] { "Count;integer32", "Big;integer64", "Level;float32", "Greeting;stringvariablebinary", "Raw;stringvariablebinary", "Ints;integer32table", "Longs;integer64table", "Reals;float32table", "Names;stringtablebinary" },
                         Array.FindAll(File.ReadAllLines(PathOf("again.txt")), s => !s.StartsWith("'")));

            // An unknown type name on any line fails the whole read with FileError, and the
            // message names the bad type.
            File.WriteAllText(PathOf("bad.txt"), "Count,integer32\nLevel,real\n");
            Assert.Equal(ArchivePacControllerTags.ResultTypes.FileError, objReader.ReadSimpleManifest(PathOf("bad.txt")));
            Assert.Contains("real", objReader.Messages.GetEntry(0));
        }

        [Fact]
        public void InitTxtAndScriptWriteOneLinePerValue()
        {
            ArchivePacControllerTags objArchive = ReadFixture();
            // The first three lines are skipped. Each value then takes one line: 64-bit integers
            // carry a ".." suffix, Greeting puts its text on the line after its header, and binary
            // strings become a backslash note instead of a value.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToInitTxtFile(PathOf("init.txt")));
            Assert.Equal(new[] { "42 ^Count @!", "1234567890123.. ^Big @!", "3.50000000e+000 ^Level @!", "*Greeting $INN", "Hello world",
                                 "\\ tag Raw has an invalid character", "7 0 }Ints TABLE!", "-8 1 }Ints TABLE!", "20.. 0 }Longs 2TABLE!",
                                 "2.50000000e+000 0 }Reals TABLE!", "0 {Names $TABLE@ $INN", "alpha", "\\ string table Names[1]  has an invalid character" },
                         File.ReadAllLines(PathOf("init.txt"))[3..]);

            // The Optoscript export skips two header lines; binary strings become // notes, so
            // even unprintable entries still yield one line each.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToOptoscript(PathOf("script.txt")));
            Assert.Equal(new[] { "Count = 42;", "Big = 1234567890123I64;", "Level = 3.50000000e+000;", "Greeting = \"Hello world\";",
                                 "// string variable Raw is binary and is not printed", "Ints[0] = 7;", "Ints[1] = -8;", "Longs[0] = 20I64;",
                                 "Reals[0] = 2.50000000e+000;", "Names[0] = \"alpha\";", "// string table Names element 1 is binary and is not printed" },
                         File.ReadAllLines(PathOf("script.txt"))[2..]);
        }

        [Fact]
        public void WritersRefuseBeforeAnyManifest()
        {
            // A fresh archive has no manifest, so all three writers refuse with
            // InvalidManifestOption.
            ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
            Assert.Equal(ArchivePacControllerTags.ResultTypes.InvalidManifestOption, objArchive.WriteDataToXmlManifestFile(PathOf("a.xml"), null));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.InvalidManifestOption, objArchive.WriteSimpleManifest(PathOf("a.txt"), ","));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.InvalidManifestOption, objArchive.WriteDataToInitTxtFile(PathOf("init.txt")));
            Assert.Contains("not valid", objArchive.Messages.GetEntry(0));

            // A file with a bad value gives no manifest, not the part before it.
            File.WriteAllText(PathOf("bad.xml"), sManifestXml.Replace("value=\"20\"", "value=\"2O\""));
            // "2O" has a letter in place of a digit, so the parse fails as FileFormatError, and
            // the simple-list write that follows shows that no manifest was kept.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.FileFormatError, objArchive.ReadXMLManifestFromFile(PathOf("bad.xml"), null));
            Assert.Equal(ArchivePacControllerTags.ResultTypes.InvalidManifestOption, objArchive.WriteSimpleManifest(PathOf("a.txt"), ","));

            // The second line has no comma separator, so the list fails as FileFormatError.
            File.WriteAllText(PathOf("missing.txt"), "Count,integer32\nLevel float32 extra\n");
            Assert.Equal(ArchivePacControllerTags.ResultTypes.FileFormatError, objArchive.ReadSimpleManifest(PathOf("missing.txt")));
            // After that failure the Optoscript writer refuses with ManifestNotRead and creates no
            // file at all.
            Assert.Equal(ArchivePacControllerTags.ResultTypes.ManifestNotRead, objArchive.WriteDataToOptoscript(PathOf("script.txt")));
            Assert.Equal("Manifest has not been read.", objArchive.Messages.GetEntry(0));
            Assert.False(File.Exists(PathOf("script.txt")));
        }
    }
}
