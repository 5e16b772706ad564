/*
 * Variant of the results-file wrapper whose results section is a QualityResultsSection2. That
 * section adds a per-quality-type statistics block after the time-step data; header and footer
 * setup is the same as in the base class.
 */
namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityResultsFile2 : QualityResultsFile
    {
        public QualityResultsFile2(string fileName) : base(fileName)
        {
        }

        /// <summary>
        /// Takes the same arguments as the base property; only the section type differs. That
        /// difference changes the per-type stride used by every offset computed in the section.
        /// </summary>
        public override QualityResultsSection QualityResultsSection
        {
            get
            {
                if (m_qualityResultsSection == null)
                {
                    m_qualityResultsSection = new QualityResultsSection2(HeaderFileSection.SectionEnd,
                      HeaderFileSection.GetQualityTypesCount(), HeaderFileSection.GetNodeCount(),
                      HeaderFileSection.GetLinkCount(), FooterFileSection.GetResultStepCount(), Reader);
                }

                return m_qualityResultsSection;
            }
        }

        protected override void InitializeSections()
        {
            m_headerFileSection = new QualityHeaderFileSection(0, Reader);
            m_headerFileSection.InitializeSection();

            int qualitySpeciesCount = m_headerFileSection.GetQualityTypesCount();

            m_footerFileSection = new QualityFooterFileSection(0, Reader);
            m_footerFileSection.InitializeSection();
        }
    }
}
