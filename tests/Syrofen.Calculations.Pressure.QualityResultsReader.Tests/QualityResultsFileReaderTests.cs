/*
 * xUnit tests that write small synthetic files with ResultsFileWriter into a temporary folder,
 * open them with QualityResultsFileReader and check each read against the formulas that produced
 * the values. xUnit builds a new instance for every test, so each test gets its own folder, which
 * Dispose deletes. The tests cover version and magic-number checks, header and footer fields,
 * concentrations read in three shapes, version 2 extremes with NaN on version 1, NaN for
 * out-of-range indices, file release on Close, and the string reads of FileSectionBase.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Syrofen.Calculations.Pressure.QualityResultsReader.Tests.ResultsFileWriter;

namespace Syrofen.Calculations.Pressure.QualityResultsReader.Tests
{
    public class QualityResultsFileReaderTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs once per test instance and creates a fresh, uniquely named
        /// directory for that test's files.
        /// </summary>
        private string m_folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Counts the files written in this instance so that each WriteFile call gets its own name
        /// (results1.qual, results2.qual, ...).
        /// </summary>
        private int m_fileCount;

        public void Dispose()
        {
            // The delete is recursive, so it also removes every file written during the test.
            Directory.Delete(m_folder, true);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void OpenAcceptsVersionOneAndTwo(int version)
        {
            QualityResultsFileReader reader = OpenFile(version);

            Assert.True(reader.IsValid);
            reader.Close();
        }

        [Fact]
        public void OpenRefusesMissingFileAndWrongMagicNumbers()
        {
            // There are three refusals: the path does not exist, the header magic number is 1, and
            // the footer magic number is 1, with the other magic number left correct each time.
            Assert.False(new QualityResultsFileReader(Path.Combine(m_folder, "missing.qual")).Open());
            Assert.False(new QualityResultsFileReader(WriteFile(1, 1, MagicNumber)).Open());
            Assert.False(new QualityResultsFileReader(WriteFile(1, MagicNumber, 1)).Open());
        }

        [Fact]
        public void OpenOfVersionThreeSucceedsButIsNotValid()
        {
            QualityResultsFileReader reader = new QualityResultsFileReader(WriteFile(3));

            // For version 3, Open succeeds but IsValid is false, so callers must check both, as
            // the example program does.
            Assert.True(reader.Open());
            Assert.False(reader.IsValid);
        }

        [Fact]
        public void HeaderGivesVersionCountsAndQualityTypeNames()
        {
            QualityResultsFileReader reader = OpenFile(2);

            Assert.Equal(2, reader.HeaderSection.GetFileVersion());
            Assert.Equal(Nodes, reader.HeaderSection.GetNodeCount());
            Assert.Equal(Links, reader.HeaderSection.GetLinkCount());
            Assert.Equal(QualityTypes, reader.HeaderSection.GetQualityTypesCount());
            Assert.Equal("Age", reader.HeaderSection.GetQualityTypeString(0));
            Assert.Equal("Trace", reader.HeaderSection.GetQualityTypeString(1));
            // Index 2 equals the quality type count. Assert.Throws needs exactly System.Exception,
            // not a subclass.
            Assert.Throws<Exception>(() => reader.HeaderSection.GetQualityTypeString(2));
            reader.Close();
        }

        [Fact]
        public void ReportStepsComeFromTheFooter()
        {
            QualityResultsFileReader reader = OpenFile(1);

            // The writer puts Steps just before the closing magic number, so this value can only
            // come from the end of the file.
            Assert.Equal(Steps, reader.GetReportSteps());
            reader.Close();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void NodeConcentrationsAreReadForEachQualityTypeNodeAndStep(int version)
        {
            QualityResultsFileReader reader = OpenFile(version);

            // Nodes are elements 0 to Nodes - 1 in the writer's numbering, so the first element
            // number is 0.
            AssertConcentrations(0, Nodes, reader.GetNodeConcentration,
                reader.GetNodeConcentrationOverTime, reader.GetConcentrationForAllNodes);
            reader.Close();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void LinkConcentrationsAreReadForEachQualityTypeLinkAndStep(int version)
        {
            QualityResultsFileReader reader = OpenFile(version);

            // Link index i is writer element Nodes + i, so Nodes is passed as the first element
            // number.
            AssertConcentrations(Nodes, Links, reader.GetLinkConcentration,
                reader.GetLinkConcentrationOverTime, reader.GetConcentrationForAllLinks);
            reader.Close();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ElementExtremesAreReadFromVersionTwoAndNaNOnVersionOne(int version)
        {
            QualityResultsFileReader reader = OpenFile(version);
            // The array order matches the field numbers of Extreme: 0 min, 1 time of min, 2 max, 3
            // time of max.
            Func<int, int, double>[] nodeReads = NodeExtremeReads(reader);
            Func<int, int, double>[] linkReads = LinkExtremeReads(reader);

            for (int qualityType = 0; qualityType < QualityTypes; qualityType++)
            {
                for (int field = 0; field < 4; field++)
                {
                    for (int node = 0; node < Nodes; node++)
                    {
                        // Expected turns a version 1 value into NaN, and Assert.Equal on doubles
                        // counts NaN as equal to NaN. For version 2, quality type 1, node 2 and
                        // field 3 expect 1000 + 500 + 30 + 2 = 1532.
                        Assert.Equal(Expected(version, Extreme(qualityType, node, field)),
                            nodeReads[field](qualityType, node));
                    }

                    for (int link = 0; link < Links; link++)
                    {
                        // Link 1 is element 3 + 1 = 4, so for quality type 0 and field 0 the
                        // expected value is 500 + 0 + 4 = 504.
                        Assert.Equal(Expected(version, Extreme(qualityType, Nodes + link, field)),
                            linkReads[field](qualityType, link));
                    }
                }
            }

            reader.Close();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void NetworkRangesAreReadFromVersionTwoAndNaNOnVersionOne(int version)
        {
            QualityResultsFileReader reader = OpenFile(version);
            Func<int, double>[] rangeReads = NetworkRangeReads(reader);

            for (int qualityType = 0; qualityType < QualityTypes; qualityType++)
            {
                for (int field = 0; field < 4; field++)
                {
                    // The field order follows NetworkRangeReads: min of nodes, max of nodes, min
                    // of links, max of links. For example, quality type 1 and field 2 give 1000 +
                    // 900 + 2 = 1902.
                    Assert.Equal(Expected(version, NetworkRange(qualityType, field)),
                        rangeReads[field](qualityType));
                }
            }

            reader.Close();
        }

        [Fact]
        public void OutOfRangeIndicesGiveNaN()
        {
            QualityResultsFileReader reader = OpenFile(2);

            // Outside gives -1 and count, the indices just below and just past the valid range.
            foreach (int qualityType in Outside(QualityTypes))
            {
                Assert.Equal(double.NaN, reader.GetNodeConcentration(qualityType, 0, 0));
                Assert.Equal(double.NaN, reader.GetLinkConcentration(qualityType, 0, 0));
                // An over-time read with a bad index is expected to give an array of Steps NaNs,
                // not an empty array or an exception.
                Assert.Equal(NaNs(Steps), reader.GetNodeConcentrationOverTime(qualityType, 0));
                Assert.Equal(NaNs(Steps), reader.GetLinkConcentrationOverTime(qualityType, 0));
                // An all-elements read with a bad quality type gives one NaN per node, so the
                // length still matches the element count.
                Assert.Equal(NaNs(Nodes), reader.GetConcentrationForAllNodes(qualityType, 0));
                Assert.Equal(NaNs(Links), reader.GetConcentrationForAllLinks(qualityType, 0));
                Assert.All(NodeExtremeReads(reader).Concat(LinkExtremeReads(reader)),
                    read => Assert.Equal(double.NaN, read(qualityType, 0)));
                Assert.All(NetworkRangeReads(reader), read => Assert.Equal(double.NaN, read(qualityType)));
            }

            foreach (int node in Outside(Nodes))
            {
                Assert.Equal(double.NaN, reader.GetNodeConcentration(0, node, 0));
                Assert.Equal(NaNs(Steps), reader.GetNodeConcentrationOverTime(0, node));
                Assert.All(NodeExtremeReads(reader), read => Assert.Equal(double.NaN, read(0, node)));
            }

            foreach (int link in Outside(Links))
            {
                Assert.Equal(double.NaN, reader.GetLinkConcentration(0, link, 0));
                Assert.Equal(NaNs(Steps), reader.GetLinkConcentrationOverTime(0, link));
                Assert.All(LinkExtremeReads(reader), read => Assert.Equal(double.NaN, read(0, link)));
            }

            // Step indices are only taken by the single-value and all-at-step reads, so only those
            // are checked here.
            foreach (int step in Outside(Steps))
            {
                Assert.Equal(double.NaN, reader.GetNodeConcentration(0, 0, step));
                Assert.Equal(double.NaN, reader.GetLinkConcentration(0, 0, step));
                Assert.Equal(NaNs(Nodes), reader.GetConcentrationForAllNodes(0, step));
                Assert.Equal(NaNs(Links), reader.GetConcentrationForAllLinks(0, step));
            }

            reader.Close();
        }

        [Fact]
        public void CloseReleasesTheFile()
        {
            string path = WriteFile(2);
            QualityResultsFileReader reader = new QualityResultsFileReader(path);
            Assert.True(reader.Open());

            // While the reader is open, opening the file with FileShare.None must fail with
            // IOException, which shows that the reader holds a handle.
            Assert.Throws<IOException>(() => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None));
            reader.Close();
            // After Close the exclusive open succeeds. Disposing it at once lets Dispose delete
            // the folder.
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void StringReadsStartAtTheGivenOffset()
        {
            // The first four bytes are the little-endian int 2, followed by 'a', 'b', two zero
            // bytes, then 'c' and 'd'.
            byte[] bytes = { 2, 0, 0, 0, (byte)'a', (byte)'b', 0, 0, (byte)'c', (byte)'d' };
            StringSection section = new StringSection(new BinaryReader(new MemoryStream(bytes)));

            // A sized read at offset 8 takes the two bytes "cd". The fixed-size read at offset 4
            // spans 'a', 'b' and two zero bytes, and yields "ab" without the zeros.
            Assert.Equal("cd", section.CharString(8, 2));
            Assert.Equal("ab", section.FixedSizeCharString(4, 4));
            // Offset 0 holds the int 2 ahead of 'a' and 'b', and the one-argument read is expected
            // to give "ab".
            Assert.Equal("ab", section.CharString(0));
        }

        /// <summary>
        /// This subclass exists only to expose the protected string reads of FileSectionBase. Its
        /// size and initialization overrides do nothing.
        /// </summary>
        private class StringSection : FileSectionBase
        {
            public StringSection(BinaryReader reader) : base(0, reader)
            {
            }

            public override long SectionSize
            {
                get
                {
                    return 0;
                }
            }

            public override void InitializeSection()
            {
            }

            public string CharString(long offset)
            {
                return ReadCharString(offset);
            }

            public string CharString(long offset, int size)
            {
                return ReadCharString(offset, size);
            }

            public string FixedSizeCharString(long offset, int size)
            {
                return ReadFixedSizeCharString(offset, size);
            }
        }

        /// <summary>
        /// For each quality type and element it builds the expected series over all steps, compares
        /// the over-time read, then each single read, and finally each all-at-step read. For
        /// example, link index 1 at step 2 of quality type 1 is element 4, so it expects 1000 + 200
        /// + 4 = 1204.
        /// </summary>
        private static void AssertConcentrations(int firstElement, int count, Func<int, int, int, double> readOne,
            Func<int, int, double[]> readOverTime, Func<int, int, double[]> readAllAtStep)
        {
            for (int qualityType = 0; qualityType < QualityTypes; qualityType++)
            {
                for (int index = 0; index < count; index++)
                {
                    // Concentration returns whole-number floats, so the cast to double is exact
                    // and equality holds.
                    double[] overTime = Enumerable.Range(0, Steps)
                        .Select(step => (double)Concentration(qualityType, firstElement + index, step)).ToArray();
                    Assert.Equal(overTime, readOverTime(qualityType, index));
                    for (int step = 0; step < Steps; step++)
                    {
                        Assert.Equal(overTime[step], readOne(qualityType, index, step));
                    }
                }

                for (int step = 0; step < Steps; step++)
                {
                    double[] atStep = Enumerable.Range(firstElement, count)
                        .Select(element => (double)Concentration(qualityType, element, step)).ToArray();
                    Assert.Equal(atStep, readAllAtStep(qualityType, step));
                }
            }
        }

        private static Func<int, int, double>[] NodeExtremeReads(QualityResultsFileReader reader)
        {
            return new Func<int, int, double>[] { reader.GetNodeMinConcentration, reader.GetNodeTimeOfMinConcentration,
                reader.GetNodeMaxConcentration, reader.GetNodeTimeOfMaxConcentration };
        }

        private static Func<int, int, double>[] LinkExtremeReads(QualityResultsFileReader reader)
        {
            return new Func<int, int, double>[] { reader.GetLinkMinConcentration, reader.GetLinkTimeOfMinConcentration,
                reader.GetLinkMaxConcentration, reader.GetLinkTimeOfMaxConcentration };
        }

        private static Func<int, double>[] NetworkRangeReads(QualityResultsFileReader reader)
        {
            return new Func<int, double>[] { reader.GetMinNodeConcentration, reader.GetMaxNodeConcentration,
                reader.GetMinLinkConcentration, reader.GetMaxLinkConcentration };
        }

        private static double Expected(int version, double versionTwoValue)
        {
            // Version 1 files have no extremes or ranges, so the expected value there is NaN.
            return version == 2 ? versionTwoValue : double.NaN;
        }

        private static int[] Outside(int count)
        {
            return new int[] { -1, count };
        }

        private static double[] NaNs(int count)
        {
            return Enumerable.Repeat(double.NaN, count).ToArray();
        }

        private QualityResultsFileReader OpenFile(int version)
        {
            QualityResultsFileReader reader = new QualityResultsFileReader(WriteFile(version));
            // Open must succeed before any read. Each caller then asserts its own results.
            Assert.True(reader.Open());
            return reader;
        }

        /// <summary>
        /// The defaults write a well-formed file. Passing another value as either magic number
        /// gives a file that Open should refuse.
        /// </summary>
        private string WriteFile(int version, int headerMagic = MagicNumber, int footerMagic = MagicNumber)
        {
            m_fileCount++;
            string path = Path.Combine(m_folder, "results" + m_fileCount + ".qual");
            ResultsFileWriter.Write(path, version, headerMagic, footerMagic);
            return path;
        }
    }
}
