/*
 * Reads concentrations from the version 1 results block. That block holds 32-bit floats grouped by
 * quality type, then by report step, and within each step all nodes followed by all links. Every
 * accessor computes a byte offset from SectionOffset and reads floats there, returning them as
 * double. Indices are not checked here, so callers validate them first. The per-type stride comes
 * from the virtual GetQualityTypeResultOffset, which QualityResultsSection2 overrides to leave
 * room for its statistics block.
 */
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityResultsSection : FileSectionBase
    {
        protected long m_sectionSize;
        protected long m_nodeCount;
        protected long m_linkCount;
        protected long m_qualityTypesCount;
        protected long m_reportSteps;

        public QualityResultsSection(long sectionOffset, int qualityTypesCount, int nodeCount, int linkCount, int reportSteps, BinaryReader binaryReader) : 
            base(sectionOffset, binaryReader)
        {
            m_qualityTypesCount = qualityTypesCount;
            m_nodeCount = nodeCount;
            m_linkCount = linkCount;
            m_reportSteps = reportSteps;
            // Four bytes per value for each element, type and step. For example, 3 nodes, 2 links,
            // 2 types and 4 steps give 5 * 2 * 4 * 4 = 160 bytes.
            m_sectionSize = (m_nodeCount + m_linkCount) * m_qualityTypesCount * m_reportSteps * 4;
        }

        public override void InitializeSection()
        {
            return;
        }

        /// <summary>
        /// Skips the type block, then whole step rows of nodes plus links, then the node position.
        /// With 3 nodes, 2 links and 4 steps, type 1, node 2, step 1 lands at 80 + (2 + 5) * 4 =
        /// 108 bytes past SectionOffset.
        /// </summary>
        public double GetNodeConcentration(int qualityTypeIndex, int nodeIndex, int reportStepIndex)
        {
            long offset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex);
            offset += (nodeIndex + reportStepIndex * (m_nodeCount + m_linkCount)) * 4;
            return ReadFloat(offset);
        }

        /// <summary>
        /// Reads one value per step, moving one row of (nodes + links) * 4 bytes each time.
        /// </summary>
        public double[] GetNodeConcentrationOverTime(int qualityTypeIndex, int nodeIndex, int reportStepCount)
        {
            long baseOffset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex);
            double[] nodeConcentrations = new double[reportStepCount];
            for (int i = 0; i < reportStepCount; i++)
            {
                long offset = baseOffset + (nodeIndex + i * (m_nodeCount + m_linkCount)) * 4;
                nodeConcentrations[i] = ReadFloat(offset);
            }

            return nodeConcentrations;
        }

        /// <summary>
        /// A node row is contiguous for a given step, so one seek followed by m_nodeCount
        /// sequential reads covers it.
        /// </summary>
        public double[] GetAllNodeConcentrations(int qualityTypeIndex, int reportStepIndex)
        {
            long offset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex) +
                reportStepIndex * (m_nodeCount + m_linkCount) * 4;

            return ReadDoubleArray(offset, m_nodeCount);
        }

        /// <summary>
        /// Link values follow the nodes in each step row, hence the extra m_nodeCount. With 3 nodes
        /// and 2 links, link 1 at step 1 of type 0 is (1 + 5 + 3) * 4 = 36 bytes in.
        /// </summary>
        public double GetLinkConcentration(int qualityTypeIndex, int linkIndex, int reportStepIndex)
        {
            long offset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex);
            offset += (linkIndex + reportStepIndex * (m_nodeCount + m_linkCount) + m_nodeCount) * 4;
            return ReadFloat(offset);
        }

        public double[] GetLinkConcentrationOverTime(int qualityTypeIndex, int linkIndex, int reportStepCount)
        {
            long baseOffset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex);
            double[] linkConcentrations = new double[reportStepCount];
            for (int i = 0; i < reportStepCount; i++)
            {
                long offset = baseOffset + (linkIndex + i * (m_nodeCount + m_linkCount) + m_nodeCount) * 4;
                linkConcentrations[i] = ReadFloat(offset);
            }

            return linkConcentrations;
        }

        /// <summary>
        /// The link part of a step row starts m_nodeCount values after the row start and runs for
        /// m_linkCount contiguous floats.
        /// </summary>
        public double[] GetAllLinkConcentrations(int qualityTypeIndex, int reportStepIndex)
        {
            long offset = SectionOffset + GetQualityTypeResultOffset(qualityTypeIndex) +
                (reportStepIndex * (m_nodeCount + m_linkCount) + m_nodeCount) * 4;

            return ReadDoubleArray(offset, m_linkCount);
        }

        protected virtual long GetQualityTypeResultOffset(int qualityTypeIndex)
        {
            return qualityTypeIndex * m_reportSteps * (m_nodeCount + m_linkCount) * 4;
        }

        /// <summary>
        /// Seeks once and reads count consecutive 32-bit floats. The offset is a position from the
        /// start of the stream.
        /// </summary>
        protected double[] ReadDoubleArray(long offset, long count)
        {
            this.Stream.Seek(offset, SeekOrigin.Begin);
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = this.Reader.ReadSingle();
            }

            return values;
        }

        public override long SectionSize
        {
            get
            {
                return m_sectionSize;
            }
        }
    }
}
