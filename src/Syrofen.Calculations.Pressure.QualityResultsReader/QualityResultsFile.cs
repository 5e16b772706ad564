/*
 * Opens a results file lazily through one shared FileStream and BinaryReader, and builds its
 * section objects on top of that single reader. Construction runs InitializeSections, which
 * creates the header section at offset 0 and then the footer section. Each of those checks the
 * file's magic number as it is built, so a bad file throws from this constructor. The results
 * section is built on first access from the header's end position and counts and from the footer's
 * step count. Close releases the reader and forgets the stream, so a later Reader access opens the
 * file again.
 */
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityResultsFile
    {
        protected QualityHeaderFileSection m_headerFileSection;
        protected QualityResultsSection m_qualityResultsSection;
        protected QualityFooterFileSection m_footerFileSection;
        private BinaryReader m_reader;
        private FileStream m_stream;
        private string m_fileName;

        public QualityResultsFile(string fileName)
        {
            m_fileName = fileName;
            InitializeSections();
        }

        public void Close()
        {
            Reader.Close();
            m_reader = null;
            m_stream = null;
        }

        /// <summary>
        /// Virtual and called from the constructor, so a subclass override runs before the subclass
        /// constructor body. The header is created before the footer, and both use the same Reader.
        /// </summary>
        protected virtual void InitializeSections()
        {
            m_headerFileSection = new QualityHeaderFileSection(0, Reader);
            m_headerFileSection.InitializeSection();

            int qualitySpeciesCount = m_headerFileSection.GetQualityTypesCount();

            m_footerFileSection = new QualityFooterFileSection(0, Reader);
            m_footerFileSection.InitializeSection();
        }

        public QualityHeaderFileSection HeaderFileSection
        {
            get
            {
                return m_headerFileSection;
            }
        }

        /// <summary>
        /// Built once, on first access, and reused afterwards. It starts at the header's SectionEnd
        /// and is sized by the header's type, node and link counts and the footer's report-step
        /// count.
        /// </summary>
        public virtual QualityResultsSection QualityResultsSection
        {
            get
            {
                if (m_qualityResultsSection == null)
                {
                    m_qualityResultsSection = new QualityResultsSection(HeaderFileSection.SectionEnd,
                      HeaderFileSection.GetQualityTypesCount(), HeaderFileSection.GetNodeCount(),
                      HeaderFileSection.GetLinkCount(), FooterFileSection.GetResultStepCount(), Reader);
                }

                return m_qualityResultsSection;
            }
        }

        public QualityFooterFileSection FooterFileSection
        {
            get
            {
                return m_footerFileSection;
            }
        }

        /// <summary>
        /// Created on first use over Stream. Every section object receives this same reader, so all
        /// their reads move one shared stream position.
        /// </summary>
        protected BinaryReader Reader
        {
            get
            {
                if (m_reader == null)
                {
                    m_reader = new BinaryReader(Stream);
                }

                return m_reader;
            }
        }

        private FileStream Stream
        {
            get
            {
                if (m_stream == null)
                {
                    m_stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                return m_stream;
            }
        }

        private string FileName
        {
            get
            {
                return m_fileName;
            }
        }
    }
}
