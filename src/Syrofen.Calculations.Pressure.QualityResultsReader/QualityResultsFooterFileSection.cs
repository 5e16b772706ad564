/*
 * Reads the 8-byte trailer at the end of the file: a 32-bit report-step count followed by the
 * magic number. Both values are read together on first request and cached. The constructor forces
 * that read and throws when the magic number does not match.
 */
using System;
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityFooterFileSection : FileSectionBase
    {
        private int m_magicNumber;
        private int m_resultStepCount;

        public QualityFooterFileSection(long sectionOffset, BinaryReader binaryReader) 
            : base(sectionOffset, binaryReader)
        {
            // Starting below 1 forces the first GetMagicNumber call to read the trailer. Any value
            // at or below zero causes a re-read.
            m_magicNumber = -1;
            if(MAGIC_NUMBER != this.GetMagicNumber())
            {
                throw new System.Exception("Invalid file.");
            }
        }

        public override void InitializeSection()
        {
            return;
        }

        public override long SectionSize
        {
            get 
            {
                return 8;
            }
        }

        public int GetMagicNumber()
        {
            if (m_magicNumber <= 0)
            {
                ReadFooterSection();
            }
            
            return m_magicNumber;
        }

        public int GetResultStepCount()
        {
            if (m_magicNumber <= 0)
            {
                ReadFooterSection();
            }

            return m_resultStepCount;
        }

        private void ReadFooterSection()
        {
            // Positions relative to the end of the stream, so the sectionOffset passed to the
            // constructor plays no part in where the trailer is read.
            Stream.Seek(-SectionSize, SeekOrigin.End);
            m_resultStepCount = Reader.ReadInt32();
            m_magicNumber = Reader.ReadInt32();
        }
    }
}
