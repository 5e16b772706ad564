/*
 * Reads the fixed 20-byte header at the start of the file as five 32-bit integers: magic number,
 * file version, node count, link count and quality-type count. Each getter reads its field through
 * ReadInt32 on every call, and nothing is cached in this class. The constructor throws when the
 * magic number does not match, which is how an unrelated file is rejected.
 */
using System;
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityHeaderFileSection : FileSectionBase
    {
        /// <summary>
        /// Byte offsets of the five fields, 4 bytes apart, which together fill SectionSize.
        /// </summary>
        private const long MAGIC_NUMBER_OFFSET = 0;
        private const long FILE_VERSION_OFFSET = 4;
        private const long NODE_COUNT_OFFSET = 8;
        private const long LINK_COUNT_OFFSET = 12;
        private const long QUALITY_TYPES_COUNT_OFFSET = 16;

        public QualityHeaderFileSection(long sectionOffset, BinaryReader binaryReader) 
            : base(sectionOffset, binaryReader)
        {
            if (MAGIC_NUMBER != GetMagicNumber())
            {
                throw new System.Exception("Invalid file.");
            }
        }
        
        public override void InitializeSection()
        {
            return;
        }

        public int GetMagicNumber()
        {
            return ReadInt32(MAGIC_NUMBER_OFFSET);
        }

        public int GetFileVersion()
        {
            return ReadInt32(FILE_VERSION_OFFSET);
        }

        public int GetNodeCount()
        {
            return ReadInt32(NODE_COUNT_OFFSET);
        }

        public int GetLinkCount()
        {
            return ReadInt32(LINK_COUNT_OFFSET);
        }

        public int GetQualityTypesCount()
        {
            return ReadInt32(QUALITY_TYPES_COUNT_OFFSET);
        }

        /// <summary>
        /// Only indices 0 and 1 have labels, and any other index throws.
        /// </summary>
        public string GetQualityTypeString(int qualityTypeIndex)
        {
            if (qualityTypeIndex == 0)
            {
                return "Age";
            }
            else if (qualityTypeIndex == 1)
            {
                return "Trace";
            }

            throw new System.Exception("Incorrect QualityTypeIndex");
        }

        public override long SectionSize
        {
            get 
            { 
                return 20; 
            }
        }
    }
}
