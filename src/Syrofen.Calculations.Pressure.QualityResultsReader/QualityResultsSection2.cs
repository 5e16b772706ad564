/*
 * Reads the version 2 results layout, where each quality type's block is the version 1 step data
 * followed by a statistics block. The statistics block starts with four floats: min and max over
 * nodes, then min and max over links. It continues, first for nodes and then for links, with four
 * arrays holding one 4-byte value per element: minimum, time of minimum, maximum and time of
 * maximum. Overriding GetQualityTypeResultOffset makes the inherited step-data getters use the
 * longer per-type stride as well. Indices are not checked here.
 */
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityResultsSection2 : QualityResultsSection
    {
        public QualityResultsSection2(long sectionOffset, int qualityTypesCount, int nodeCount, int linkCount, int reportSteps, BinaryReader binaryReader) :
            base(sectionOffset, qualityTypesCount, nodeCount, linkCount, reportSteps, binaryReader)
        {
            // The base constructor already stored these counts. The section size is recomputed
            // below because the base formula has no statistics block.
            m_qualityTypesCount = qualityTypesCount;
            m_nodeCount = nodeCount;
            m_linkCount = linkCount;
            m_reportSteps = reportSteps;
            long rangeCountPerQualityType = 4 + m_nodeCount * 4 + m_linkCount * 4;
            // rangeCountPerQualityType counts 4-byte values, not bytes: four range values plus
            // four statistics per node and per link. With 3 nodes, 2 links, 4 steps and 2 types
            // this gives (20 + 4 + 12 + 8) * 2 * 4 = 352 bytes, equal to 2 *
            // GetCompleteQualityResultsSizePerQualityType().
            m_sectionSize = ((m_nodeCount + m_linkCount) * m_reportSteps + rangeCountPerQualityType) * m_qualityTypesCount * 4;
        }

        public override void InitializeSection()
        {
            return;
        }

        public double GetMinNodeConcentration(int qualityTypeIndex)
        {
            long offset = SectionOffset + GetAttributeRangeResultOffset(qualityTypeIndex);

            return ReadFloat(offset);
        }

        /// <summary>
        /// The four range floats are stored in the order node min, node max, link min, link max, so
        /// the offset grows by 4 for each.
        /// </summary>
        public double GetMaxNodeConcentration(int qualityTypeIndex)
        {
            long offset = SectionOffset + GetAttributeRangeResultOffset(qualityTypeIndex) + 4;
            
            return ReadFloat(offset);
        }

        public double GetMinLinkConcentration(int qualityTypeIndex)
        {
            long offset = SectionOffset + GetAttributeRangeResultOffset(qualityTypeIndex) + 8;

            return ReadFloat(offset);
        }

        public double GetMaxLinkConcentration(int qualityTypeIndex)
        {
            long offset = SectionOffset + GetAttributeRangeResultOffset(qualityTypeIndex) + 12;

            return ReadFloat(offset);
        }

        public double GetNodeMinConcentration(int qualityTypeIndex, int nodeIndex)
        {
            // The node minimum array starts right at the element statistics block.
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            offset += nodeIndex * 4;

            return ReadFloat(offset);
        }

        public int GetNodeTimeOfMinConcentration(int qualityTypeIndex, int nodeIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            // Each node array is m_nodeCount * 4 bytes long. Times of minimum therefore follow one
            // array later, maxima two arrays later and times of maximum three.
            offset += (nodeIndex * 4 + m_nodeCount * 4);

            return ReadInt32(offset);
        }

        public double GetNodeMaxConcentration(int qualityTypeIndex, int nodeIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            offset += (nodeIndex * 4 + m_nodeCount * 8);

            return ReadFloat(offset);
        }

        public int GetNodeTimeOfMaxConcentration(int qualityTypeIndex, int nodeIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            // With 3 nodes, 2 links and 4 steps, type 1's element statistics start at 176 + 80 +
            // 16 = 272. Node 2's time of maximum is then at 272 + 8 + 36 = 316 bytes past
            // SectionOffset.
            offset += (nodeIndex * 4 + m_nodeCount * 12);

            return ReadInt32(offset);
        }

        public double GetLinkMinConcentration(int qualityTypeIndex, int linkIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            // Link arrays begin after all node statistics, m_nodeCount * 16 bytes in, and repeat
            // the same four-array order sized by m_linkCount.
            offset += (linkIndex * 4 + m_nodeCount * GetStatisticsResultsSizePerElement());
            return ReadFloat(offset);
        }

        public int GetLinkTimeOfMinConcentration(int qualityTypeIndex, int linkIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            offset += (linkIndex * 4 + m_linkCount * 4 + m_nodeCount * GetStatisticsResultsSizePerElement());
            
            return ReadInt32(offset);
        }

        public double GetLinkMaxConcentration(int qualityTypeIndex, int linkIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            // For example, with 3 nodes and 2 links, link 1's maximum is 4 + 16 + 48 = 68 bytes
            // past the start of the element statistics.
            offset += (linkIndex * 4 + m_linkCount * 8 + m_nodeCount * GetStatisticsResultsSizePerElement());

            return ReadFloat(offset);
        }

        public int GetLinkTimeOfMaxConcentration(int qualityTypeIndex, int linkIndex)
        {
            long offset = SectionOffset + GetElementRangeResultOffset(qualityTypeIndex);
            offset += (linkIndex * 4 + m_linkCount * 12 + m_nodeCount * GetStatisticsResultsSizePerElement());

            return ReadInt32(offset);
        }

        protected long GetNodeAndLinksQualityResultsSizePerQualityType()
        {
            return m_reportSteps * (m_nodeCount + m_linkCount) * 4;
        }

        /// <summary>
        /// 16 bytes for the four range values plus 16 per node and per link for the four
        /// statistics. With 3 nodes and 2 links that is 96 bytes.
        /// </summary>
        protected long GetQualityRangeResultsSizePerQualityType()
        {
            return (4 * 4) + (m_nodeCount + m_linkCount) * GetStatisticsResultsSizePerElement();
                       
        }

        protected long GetCompleteQualityResultsSizePerQualityType()
        {
            return
                GetNodeAndLinksQualityResultsSizePerQualityType() +
                GetQualityRangeResultsSizePerQualityType();
        }

        /// <summary>
        /// Each type occupies its step data plus its statistics; with 3 nodes, 2 links and 4 steps
        /// that is 80 + 96 = 176 bytes per type.
        /// </summary>
        protected override long GetQualityTypeResultOffset(int qualityTypeIndex)
        {
            return qualityTypeIndex * GetCompleteQualityResultsSizePerQualityType();
        }

        /// <summary>
        /// The four range floats sit right after the type's step data.
        /// </summary>
        protected virtual long GetAttributeRangeResultOffset(int qualityTypeIndex)
        {
            return GetQualityTypeResultOffset(qualityTypeIndex) + GetNodeAndLinksQualityResultsSizePerQualityType();
        }

        /// <summary>
        /// Skips the four 4-byte range values.
        /// </summary>
        protected virtual long GetElementRangeResultOffset(int qualityTypeIndex)
        {
            return GetAttributeRangeResultOffset(qualityTypeIndex) + 16;
        }

        /// <summary>
        /// Four 4-byte values per element: minimum, time of minimum, maximum and time of maximum.
        /// </summary>
        protected long GetStatisticsResultsSizePerElement()
        {
            return 16;
        }
    }
}
