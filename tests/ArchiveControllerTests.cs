using System;
using System.IO;
using System.Linq;
using Jalvinix22ArchivePacControllerTags;
using Xunit;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// The archive's controller jobs through the stand-in.
    /// </summary>
    public class ArchiveControllerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test case, so every case gets its own folder,
        /// and all files a case writes go here so Dispose can remove them together.
        /// </summary>
        internal readonly string sFolder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Callers pass only bare names such as "simple.txt"; the same name reused within one test
        /// overwrites the earlier file.
        /// </summary>
        internal string PathOf(string sName)
        {
            return Path.Combine(sFolder, sName);
        }

        /// <summary>
        /// Writes the archive's current manifest as comma-separated name,type lines and reads them
        /// back, dropping lines that start with an apostrophe so only entries remain. Success is
        /// asserted first so a failed write stops the test here rather than at a missing file.
        /// Every call reuses simple.txt, overwriting the previous list.
        /// </summary>
        internal string[] SimpleManifest(ArchivePacControllerTags objArchive)
        {
            Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteSimpleManifest(PathOf("simple.txt"), ","));
            return File.ReadAllLines(PathOf("simple.txt")).Where(s => !s.StartsWith("'")).ToArray();
        }

        /// <summary>
        /// Deletes the folder recursively, taking every file the test case wrote with it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        /// <summary>
        /// Runs the manifest read in both reply layouts, and once more in the counted layout with a
        /// "split" line appended to the StandIn's strategy text.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void ManifestFromControllerListsItsVariablesAndTables(bool bCounted, bool bSplitReplies)
        {
            // The second constructor argument rewrites the StandIn's strategy text; here it
            // appends "\nsplit" only when bSplitReplies is set and returns the text unchanged
            // otherwise.
            using (StandIn objStandIn = new StandIn(bCounted, s => bSplitReplies ? s + "\nsplit" : s))
            {
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                // With no type or name lists and the last flag false, every variable and table the
                // StandIn declares comes back, in declaration order.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestFromController("127.0.0.1", objStandIn.i32Port, 2000, null, null, false));
                // Plain string variables and tables are recorded under their binary type names,
                // stringvariablebinary and stringtablebinary.
                Assert.Equal(new[] { "Count,integer32", "Big,integer64", "Level,float32", "Up,uptimer", "Down,downtimer", "Greeting,stringvariablebinary",
                                     "Ints,integer32table", "Longs,integer64table", "Reals,float32table", "Names,stringtablebinary" }, SimpleManifest(objArchive));

                // Excluding these four types drops Big, Up, Down and Reals. Of the remaining tags,
                // only those whose names contain "e" or "Ints" appear in the expected list, so
                // Count and Longs drop out even though their types are not excluded.
                Item.eItemTypes[] earyExcluded = { Item.eItemTypes.integer64, Item.eItemTypes.uptimer, Item.eItemTypes.downtimer, Item.eItemTypes.float32table };
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestFromController("127.0.0.1", objStandIn.i32Port, 2000, earyExcluded, new[] { "e", "Ints" }, false));
                Assert.Equal(new[] { "Level,float32", "Greeting,stringvariablebinary", "Ints,integer32table", "Names,stringtablebinary" }, SimpleManifest(objArchive));

                // With the final flag true and both lists null, the same StandIn yields only
                // Count, Greeting and Ints, so the narrowing comes from the controller side rather
                // than from the exclusion arguments.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestFromController("127.0.0.1", objStandIn.i32Port, 2000, null, null, true));
                Assert.Equal(new[] { "Count,integer32", "Greeting,stringvariablebinary", "Ints,integer32table" }, SimpleManifest(objArchive));
                // A separate Controller connection then checks that the named object exists on the
                // controller after that read.
                Controller objController = objStandIn.Open();
                int[] i32aryInfo;
                Assert.Equal(ErrorResponse.Success, objController.ReadObjectInfo("*A201602605122354UploadingTagData", out i32aryInfo));
            }
        }

        [Fact]
        public void ManifestFromControllerFaults()
        {
            // Removing the AllowTagUploadsForThisStrategy declaration from the strategy text makes
            // the manifest read refuse with TagUploadBlocked, and the first message carries that
            // result's name.
            using (StandIn objStandIn = new StandIn(true, s => s.Replace("int32 AllowTagUploadsForThisStrategy 1", "")))
            {
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.TagUploadBlocked, objArchive.ReadManifestFromController("127.0.0.1", objStandIn.i32Port, 2000, null, null, false));
                Assert.Contains("TagUploadBlocked", objArchive.Messages.GetEntry(0));
                // A refused read leaves no manifest behind, so writing the simple list is rejected
                // as InvalidManifestOption.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.InvalidManifestOption, objArchive.WriteSimpleManifest(PathOf("simple.txt"), ","));

                // The port is saved before disposing the StandIn so the next call targets a port
                // where nothing answers; the smaller timeout keeps the failing connect short.
                int i32Port = objStandIn.i32Port;
                objStandIn.Dispose();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.CommunicationFault, objArchive.ReadManifestFromController("127.0.0.1", i32Port, 500, null, null, false));
                // The connect failure is reported with this exact text as the first message entry.
                Assert.Equal("Trying to connect to the controller failed", objArchive.Messages.GetEntry(0));
            }
        }

        /// <summary>
        /// Runs the read, export and write-back cycle in both reply layouts.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ManifestDataIsReadAndWrittenBack(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                // Data cannot be read before a manifest exists; ManifestNotRead comes back until
                // ReadManifestFromController has succeeded.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.ManifestNotRead, objArchive.ReadManifestDataFromController("127.0.0.1", objStandIn.i32Port, 2000));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestFromController("127.0.0.1", objStandIn.i32Port, 2000, null, null, false));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestDataFromController("127.0.0.1", objStandIn.i32Port, 2000));
                // The Optoscript export is checked below from its third line on.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToOptoscript(PathOf("script.txt")));
                // Each value becomes one assignment line: 64-bit values carry an I64 suffix,
                // floats use the 3.50000000e+000 form, and each table element gets its own indexed
                // line. Up and Down are in the manifest but produce no lines here.
                Assert.Equal(new[] { "Count = 42;", "Big = 1234567890123I64;", "Level = 3.50000000e+000;", "Greeting = \"Hello world\";",
                                     "Ints[0] = 1;", "Ints[1] = 2;", "Ints[2] = 3;", "Ints[3] = 4;", "Ints[4] = 5;", "Longs[0] = 10I64;", "Longs[1] = 20I64;", "Longs[2] = 30I64;",
                                     "Reals[0] = 1.50000000e+000;", "Reals[1] = 2.50000000e+000;", "Reals[2] = 3.50000000e+000;",
                                     "Names[0] = \"alpha\";", "Names[1] = \"beta\";", "Names[2] = \"gamma\";" },
                             File.ReadAllLines(PathOf("script.txt"))[2..]);

                // Overwrites four tags directly on the controller (Count to 0, Greeting to
                // "changed", Longs to zeros, Names to x, y, z) so the write-back has something
                // visible to restore.
                Controller objController = objStandIn.Open();
                objController.Write32BitIntegerVariable("Count", false, 0);
                objController.WriteStringVariable("Greeting", false, "changed");
                objController.Write64BitIntegerTable("Longs", false, new long[] { 0, 0, 0 }, 0, 3);
                objController.WriteStringTable("Names", false, new[] { "x", "y", "z" }, 0, 3);
                // Writing the captured data back must succeed with an empty message log.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteManifestDataToController("127.0.0.1", objStandIn.i32Port, 2000));
                Assert.Equal(0, objArchive.Messages.Count);

                int i32Count;
                string sGreeting;
                long[] i64aryLongs;
                string[] saryNames;
                // Reading the four tags back through the same connection must return the values
                // captured before the overwrite, not the ones written just above.
                objController.Read32BitIntegerVariable("Count", false, out i32Count);
                objController.ReadStringVariable("Greeting", false, out sGreeting);
                objController.Read64BitIntegerTable("Longs", false, 0, 3, out i64aryLongs);
                objController.ReadStringTable("Names", false, 0, 3, out saryNames);
                Assert.Equal(42, i32Count);
                Assert.Equal("Hello world", sGreeting);
                Assert.Equal(new long[] { 10, 20, 30 }, i64aryLongs);
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, saryNames);
            }
        }

        [Fact]
        public void VerifyReportsEachChangeOnTheController()
        {
            // The rewrites remove Count and the battery reference to it, cut Ints and Reals to one
            // entry, narrow Greeting from width 32 to 8, widen Names to 40 with two entries, and
            // turn Level into an int32.
            using (StandIn objStandIn = new StandIn(true, s => s.Replace("int32 Count 42", "").Replace("battery ^Count", "battery").Replace("int32table Ints 1 2 3 4 5", "int32table Ints 1")
                                                                 .Replace("floattable Reals 1.5 2.5 3.5", "floattable Reals 1.5").Replace("string Greeting 32", "string Greeting 8")
                                                                 .Replace("stringtable Names 16 alpha|beta|gamma", "stringtable Names 40 alpha|beta").Replace("float Level 3.5", "int32 Level 3")))
            {
                // Loads the shared fixture from ArchiveFileTests, whose manifest has Greeting
                // width 32, Ints length 2, Longs length 1, Reals length 1, Names width 16 length
                // 2, and a Raw tag the controller does not declare.
                File.WriteAllText(PathOf("manifest.xml"), ArchiveFileTests.sManifestXml);
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadXMLManifestFromFile(PathOf("manifest.xml"), null));
                // A manifest from a file must be verified before its data can be read, hence
                // ManifestNotVerified here.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.ManifestNotVerified, objArchive.ReadManifestDataFromController("127.0.0.1", objStandIn.i32Port, 2000));
                // Verify still returns Success when tags differ; the differences are reported only
                // through Messages.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.VerifyManifest("127.0.0.1", objStandIn.i32Port, 2000, false));
                // Collects every message in index order so the whole report can be compared at
                // once.
                string[] saryMessages = Enumerable.Range(0, objArchive.Messages.Count).Select(objArchive.Messages.GetEntry).ToArray();
                // Comparing controller against file gives: Count missing, Greeting 8 narrower than
                // 32, Raw missing, Ints 1 shorter than 2, Longs 3 longer than 1, and Names 40
                // wider than 16. Reals, now 1 long on both sides, adds nothing. A closing summary
                // line ends the report.
                Assert.Equal(new[] { "Tag Count Type integer32 Doesn't Exist on Controller",
                                     "Manifest tag changed on the controller strategy.",
                                     "Tag Greeting type stringvariablebinary controller string width is narrower than the manifest.",
                                     "Tag Raw Type stringvariablebinary Doesn't Exist on Controller",
                                     "Tag Ints type integer32table controller table is shorter than the manifest.",
                                     "Tag Longs type integer64table controller table is longer than the manifest.",
                                     "Tag Names Type stringtablebinary controller string width is wider than the manifest.",
                                     "There were tag changes in the target controller." }, saryMessages);

                // A verified file manifest reads the controller's values, tables whole.
                File.WriteAllText(PathOf("manifest.xml"), ArchiveFileTests.sManifestXml.Replace("<object tag=\"Level\" type=\"float32\" value=\"3.5e+000\" />", ""));
                // With Level removed from the file, verify passes and the data read that was
                // refused above is now allowed.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadXMLManifestFromFile(PathOf("manifest.xml"), null));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.VerifyManifest("127.0.0.1", objStandIn.i32Port, 2000, false));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestDataFromController("127.0.0.1", objStandIn.i32Port, 2000));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToOptoscript(PathOf("script.txt")));
                // Ints[0] = 1 is the controller's value rather than the file's 7, and Names[1] is
                // the controller's "beta" rather than the file's hex entry.
                Assert.Contains("Ints[0] = 1;", File.ReadAllLines(PathOf("script.txt")));
                Assert.Contains("Names[1] = \"beta\";", File.ReadAllLines(PathOf("script.txt")));

                // The tags missing on the controller fail the write.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.ItemFault, objArchive.WriteManifestDataToController("127.0.0.1", objStandIn.i32Port, 2000));
                // The failed write is summarised in the first message.
                Assert.Equal("There were errors writing data to the controller.", objArchive.Messages.GetEntry(0));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VerifyFillsInASimpleManifest(bool bCounted)
        {
            // Reads a simple list and fills it in from the controller, in both reply layouts.
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                // The list gives no widths or lengths, and its two lines use different separators,
                // a comma and a semicolon; the read accepts both.
                File.WriteAllText(PathOf("list.txt"), "Greeting,stringvariable\nNames;stringtable\n");
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadSimpleManifest(PathOf("list.txt")));
                // Verify takes widths and table lengths from the controller: Greeting 32 wide,
                // Names 16 wide and 3 long, as the XML checks below show.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.VerifyManifest("127.0.0.1", objStandIn.i32Port, 2000, false));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestDataFromController("127.0.0.1", objStandIn.i32Port, 2000));
                // The XML keeps the list's own type names, stringvariable and stringtable, and its
                // last Names row sits at index 2 of a 3-entry table.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToXmlManifestFile(PathOf("list.xml"), null));
                string sXml = File.ReadAllText(PathOf("list.xml"));
                Assert.Contains("tag=\"Greeting\" type=\"stringvariable\" width=\"32\" ascii=\"Hello world\"", sXml);
                Assert.Contains("tag=\"Names\" type=\"stringtable\" width=\"16\" tablelength=\"3\" index=\"2\" ascii=\"gamma\"", sXml);

                // Written straight after the verify, the list holds no values: empty strings go out.
                ArchivePacControllerTags objBlank = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objBlank.ReadSimpleManifest(PathOf("list.txt")));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objBlank.VerifyManifest("127.0.0.1", objStandIn.i32Port, 2000, false));
                // The write uses the width and length that verify found, so all three Names
                // entries are overwritten.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objBlank.WriteManifestDataToController("127.0.0.1", objStandIn.i32Port, 2000));
                string[] saryNames;
                // A fresh connection reads back the full 3-entry Names table.
                objStandIn.Open().ReadStringTable("Names", false, 0, 3, out saryNames);
                Assert.Equal(new[] { "", "", "" }, saryNames);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RoundTripThroughAPasswordFileToASecondController(bool bCounted)
        {
            // Two StandIns with opposite reply layouts; the second's strategy holds different
            // values for Count, Greeting, Reals and Names so the restore shows up on read-back.
            using (StandIn objFirst = new StandIn(bCounted))
            using (StandIn objSecond = new StandIn(!bCounted, s => s.Replace("int32 Count 42", "int32 Count 1").Replace("string Greeting 32 Hello world", "string Greeting 32 other")
                                                                    .Replace("floattable Reals 1.5 2.5 3.5", "floattable Reals 0 0 0").Replace("stringtable Names 16 alpha|beta|gamma", "stringtable Names 16 a|b|c")))
            {
                ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestFromController("127.0.0.1", objFirst.i32Port, 2000, null, null, false));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.ReadManifestDataFromController("127.0.0.1", objFirst.i32Port, 2000));
                // The password encrypts the XML archive, and the restoring archive must pass the
                // same one to read it.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objArchive.WriteDataToXmlManifestFile(PathOf("archive.xml"), "password"));

                ArchivePacControllerTags objRestore = new ArchivePacControllerTags();
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objRestore.ReadXMLManifestFromFile(PathOf("archive.xml"), "password"));
                // A manifest read from a file starts unverified, so verify against the second
                // controller is needed before the write.
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objRestore.VerifyManifest("127.0.0.1", objSecond.i32Port, 2000, false));
                Assert.Equal(ArchivePacControllerTags.ResultTypes.Success, objRestore.WriteManifestDataToController("127.0.0.1", objSecond.i32Port, 2000));

                // Every tag on the second controller must now hold the first controller's values,
                // floats included.
                Controller objController = objSecond.Open();
                int i32Count;
                string sGreeting;
                float[] f32aryReals;
                string[] saryNames;
                objController.Read32BitIntegerVariable("Count", false, out i32Count);
                objController.ReadStringVariable("Greeting", false, out sGreeting);
                objController.Read32BitFloatTable("Reals", false, 0, 3, out f32aryReals);
                objController.ReadStringTable("Names", false, 0, 3, out saryNames);
                Assert.Equal(42, i32Count);
                Assert.Equal("Hello world", sGreeting);
                Assert.Equal(new[] { 1.5F, 2.5F, 3.5F }, f32aryReals);
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, saryNames);
            }
        }
    }
}
