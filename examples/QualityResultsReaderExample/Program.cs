/*
 * Prints the contents of one quality results file, given as the only command-line argument. Main
 * checks the argument, opens a QualityResultsFileReader and reads the header counts, then passes
 * reader methods as delegates to two print helpers that loop over element indices. For each
 * quality type it prints node and link concentrations over time, and for version 2 files also the
 * per-element and network-wide extremes. It returns exit code 0 on success and 1 on bad arguments
 * or an unreadable file.
 */
using System;
using Syrofen.Calculations.Pressure.QualityResultsReader;

namespace QualityResultsReaderExample
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the file path, is required; any other count prints usage and
            // exits with code 1.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: QualityResultsReaderExample <quality results file>");
                return 1;
            }

            QualityResultsFileReader reader = new QualityResultsFileReader(args[0]);
            // Both checks are needed, because the tests expect a version 3 file to open yet report
            // IsValid as false. The || short-circuits, so IsValid is read only after Open returned
            // true.
            if (!reader.Open() || !reader.IsValid)
            {
                Console.WriteLine("Cannot read " + args[0] + " as a quality results file.");
                return 1;
            }

            QualityHeaderFileSection header = reader.HeaderSection;
            int nodeCount = header.GetNodeCount();
            int linkCount = header.GetLinkCount();
            int qualityTypesCount = header.GetQualityTypesCount();
            int fileVersion = header.GetFileVersion();
            Console.WriteLine("File version: " + fileVersion);
            Console.WriteLine("Nodes: " + nodeCount + ", links: " + linkCount + ", quality types: " +
                qualityTypesCount + ", report steps: " + reader.GetReportSteps());

            for (int qualityType = 0; qualityType < qualityTypesCount; qualityType++)
            {
                Console.WriteLine(header.GetQualityTypeString(qualityType) + ":");
                PrintOverTime("Node", nodeCount, qualityType, reader.GetNodeConcentrationOverTime);
                PrintOverTime("Link", linkCount, qualityType, reader.GetLinkConcentrationOverTime);
                // Element extremes and network ranges are written only in version 2 files, and a
                // version 1 file gives NaN for them, so they are skipped there.
                if (fileVersion == 2)
                {
                    PrintExtremes("Node", nodeCount, qualityType, reader.GetNodeMinConcentration,
                        reader.GetNodeTimeOfMinConcentration, reader.GetNodeMaxConcentration, reader.GetNodeTimeOfMaxConcentration);
                    PrintExtremes("Link", linkCount, qualityType, reader.GetLinkMinConcentration,
                        reader.GetLinkTimeOfMinConcentration, reader.GetLinkMaxConcentration, reader.GetLinkTimeOfMaxConcentration);
                    Console.WriteLine("  Network nodes: min " + reader.GetMinNodeConcentration(qualityType) +
                        ", max " + reader.GetMaxNodeConcentration(qualityType));
                    Console.WriteLine("  Network links: min " + reader.GetMinLinkConcentration(qualityType) +
                        ", max " + reader.GetMaxLinkConcentration(qualityType));
                }
            }

            reader.Close();
            return 0;
        }

        /// <summary>
        /// Writes one line per element index from 0 to count - 1, joining with spaces the values
        /// readOverTime(qualityType, index) returns for each report step.
        /// </summary>
        private static void PrintOverTime(string elementKind, int count, int qualityType, Func<int, int, double[]> readOverTime)
        {
            for (int index = 0; index < count; index++)
            {
                Console.WriteLine("  " + elementKind + " " + index + ": " + string.Join(" ", readOverTime(qualityType, index)));
            }
        }

        /// <summary>
        /// Each delegate is called with (quality type, element index), and the results print in the
        /// order min, time of min, max, time of max.
        /// </summary>
        private static void PrintExtremes(string elementKind, int count, int qualityType, Func<int, int, double> readMin,
            Func<int, int, double> readTimeOfMin, Func<int, int, double> readMax, Func<int, int, double> readTimeOfMax)
        {
            for (int index = 0; index < count; index++)
            {
                Console.WriteLine("  " + elementKind + " " + index + ": min " + readMin(qualityType, index) +
                    " at " + readTimeOfMin(qualityType, index) + ", max " + readMax(qualityType, index) +
                    " at " + readTimeOfMax(qualityType, index));
            }
        }
    }
}
