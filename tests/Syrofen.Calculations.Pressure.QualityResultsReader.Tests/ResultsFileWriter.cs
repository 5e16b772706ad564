/*
 * Writes a binary file with a header of five ints: magic number, version, node count, link count
 * and quality type count. Then, for each quality type, it writes the float concentration of every
 * element at every step, followed in version 2 by network ranges and per-element extremes. A
 * footer of the step count and the magic number closes the file. Every value comes from a formula
 * over its indices, so the tests can recompute any expected number without storing tables.
 */
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader.Tests
{
    // Writes a small quality results file by the layout in the README, every value its own.
    internal static class ResultsFileWriter
    {
        /// <summary>
        /// The same number is written at the start and at the end of the file, and the tests vary
        /// each one separately.
        /// </summary>
        public const int MagicNumber = 518134321;
        public const int QualityTypes = 2;
        public const int Nodes = 3;
        public const int Links = 2;
        public const int Steps = 4;

        // Elements are numbered nodes first, then links: link i is element Nodes + i.
        public static float Concentration(int qualityType, int element, int step)
        {
            // The arithmetic is in ints and the largest value is 1304 (quality type 1, step 3,
            // element 4), so it is exact as a float.
            return qualityType * 1000 + step * 100 + element;
        }

        // Field 0 is the min, 1 its time, 2 the max, 3 its time.
        public static int Extreme(int qualityType, int element, int field)
        {
            // With four fields, a spacing of 10 per field and at most 5 elements, no two fields of
            // one quality type share a value. For example, quality type 0, field 2, element 1
            // gives 521.
            return qualityType * 1000 + 500 + field * 10 + element;
        }

        // Field 0 is the min of nodes, 1 the max of nodes, 2 the min of links, 3 the max of links.
        public static float NetworkRange(int qualityType, int field)
        {
            return qualityType * 1000 + 900 + field;
        }

        public static void Write(string path, int version, int headerMagic, int footerMagic)
        {
            // BinaryWriter writes little-endian. The using block flushes and closes the file
            // before any reader opens it.
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(headerMagic);
                writer.Write(version);
                writer.Write(Nodes);
                writer.Write(Links);
                writer.Write(QualityTypes);
                for (int qualityType = 0; qualityType < QualityTypes; qualityType++)
                {
                    for (int step = 0; step < Steps; step++)
                    {
                        // The data is step-major: all nodes and then all links for step 0, then
                        // step 1, and so on.
                        for (int element = 0; element < Nodes + Links; element++)
                        {
                            writer.Write(Concentration(qualityType, element, step));
                        }
                    }

                    // The range block follows each quality type's own concentrations, not the end
                    // of the file.
                    if (version == 2)
                    {
                        WriteRanges(writer, qualityType);
                    }
                }

                writer.Write(Steps);
                writer.Write(footerMagic);
            }
        }

        /// <summary>
        /// The order is the four network floats, then the extremes of all nodes, then the extremes
        /// of all links.
        /// </summary>
        private static void WriteRanges(BinaryWriter writer, int qualityType)
        {
            for (int field = 0; field < 4; field++)
            {
                writer.Write(NetworkRange(qualityType, field));
            }

            WriteExtremes(writer, qualityType, 0, Nodes);
            WriteExtremes(writer, qualityType, Nodes, Links);
        }

        private static void WriteExtremes(BinaryWriter writer, int qualityType, int firstElement, int count)
        {
            // The data is field-major: every element's min, then every element's time of min, and
            // so on.
            for (int field = 0; field < 4; field++)
            {
                for (int element = firstElement; element < firstElement + count; element++)
                {
                    // Mins and maxes (even fields) are written as 4-byte floats and their times
                    // (odd fields) as 4-byte ints. Both take 4 bytes, so the offsets do not
                    // change.
                    if (field % 2 == 0)
                    {
                        writer.Write((float)Extreme(qualityType, element, field));
                    }
                    else
                    {
                        writer.Write(Extreme(qualityType, element, field));
                    }
                }
            }
        }
    }
}
