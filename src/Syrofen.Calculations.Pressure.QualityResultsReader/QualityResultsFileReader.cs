/*
 * Public entry point for reading quality results. Open probes the file's first two 32-bit integers
 * for a magic number and a version, then creates a version 1 or version 2 file object; every other
 * member delegates to that object's header, footer and results sections, so Open must succeed
 * first. Query methods check species, node, link and step indices against the counts stored in the
 * header and footer before reading. They answer out-of-range requests with NaN, or with an array
 * of NaN, rather than throwing. The min/max statistics queries exist only for version 2 files and
 * return NaN for version 1.
 */
using System;
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    public class QualityResultsFileReader
    {
        private string m_fileName;
        private QualityResultsFile m_qualityResultsFile = null;
        /// <summary>
        /// Compared with the first 32-bit integer of the file in Open. The section classes check
        /// the magic number again through their own base-class constant.
        /// </summary>
        private const int MAGIC_NUMBER = 518134321;

        public QualityResultsFileReader(string fileName)
        {
            m_fileName = fileName;
        }

        public QualityHeaderFileSection HeaderSection
        {
            get
            {
                return QualityResultsFile.HeaderFileSection;
            }
        }

        public QualityResultsSection QualityResultsSection
        {
            get
            {
                return QualityResultsFile.QualityResultsSection;
            }
        }

        /// <summary>
        /// The cast succeeds only when Open built a QualityResultsFile2, whose results section is a
        /// QualityResultsSection2; otherwise it throws InvalidCastException. That is why the
        /// statistics getters test the file type before using it.
        /// </summary>
        public QualityResultsSection2 QualityResultsSection2
        {
            get
            {
                return (QualityResultsSection2)QualityResultsFile.QualityResultsSection;
            }
        }

        public QualityFooterFileSection FooterSection
        {
            get
            {
                return QualityResultsFile.FooterFileSection;
            }
        }

        /// <summary>
        /// Returns false when the file is missing, when it cannot be read, or when its magic number
        /// is wrong. It also returns false when constructing the file object throws, for example
        /// because the header or footer magic check fails. The probe reader is closed in finally
        /// before the version-specific object reopens the file with its own stream.
        /// </summary>
        public bool Open()
        {
            int fileVersion = 0;
            BinaryReader reader = null;
            try
            {
                if (!File.Exists(FileName))
                {
                    return false;
                }

                // Read-only access with FileShare.Read lets other readers keep the file open at
                // the same time.
                reader = new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read));
                if (reader.ReadInt32() != MAGIC_NUMBER)
                {
                    return false;
                }
                else
                {
                    // The version is the second 32-bit integer, at byte 4, the same field the
                    // header section exposes as its file version.
                    fileVersion = reader.ReadInt32();
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            try
            {
                // Version 1 maps to the plain layout and version 2 to the layout with statistics.
                // Their constructors read and validate the header and footer immediately, which is
                // why this block is wrapped in try.
                switch (fileVersion)
                {
                    case 1:
                        {
                            m_qualityResultsFile = new QualityResultsFile(FileName);
                        }
                        break;
                    case 2:
                        {
                            m_qualityResultsFile = new QualityResultsFile2(FileName);
                        }
                        break;
                }
            }
            catch (Exception)
            {
                m_qualityResultsFile = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the file object's reader. A later query reopens the file through that object's
        /// lazy Stream property.
        /// </summary>
        public void Close()
        {
            QualityResultsFile.Close();
        }

        /// <summary>
        /// Number of report steps, read from the trailer at the end of the file.
        /// </summary>
        public int GetReportSteps()
        {
            return FooterSection.GetResultStepCount();
        }

        /// <summary>
        /// Returns one value per report step. An invalid species or node gives an array of NaN
        /// whose length is also the report-step count, so the result has the same length either
        /// way.
        /// </summary>
        public double[] GetNodeConcentrationOverTime(int speciesIndex, int nodeIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return NaNDoubleArray();
            }

            if (nodeIndex < 0 || nodeIndex >= HeaderSection.GetNodeCount())
            {
                return NaNDoubleArray();
            }

            return QualityResultsSection.GetNodeConcentrationOverTime(speciesIndex, nodeIndex, FooterSection.GetResultStepCount());
        }

        /// <summary>
        /// Returns one value per node for a single report step. No node index is involved, so only
        /// species and step are checked, and the NaN fallback has node-count length.
        /// </summary>
        public double[] GetConcentrationForAllNodes(int speciesIndex, int reportStepIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return NaNDoubleArray(HeaderSection.GetNodeCount());
            }

            if (reportStepIndex < 0 || reportStepIndex >= FooterSection.GetResultStepCount())
            {
                return NaNDoubleArray(HeaderSection.GetNodeCount());
            }

            return QualityResultsSection.GetAllNodeConcentrations(speciesIndex, reportStepIndex);
        }

        /// <summary>
        /// Link counterpart of GetNodeConcentrationOverTime, with the link index checked against
        /// the header's link count.
        /// </summary>
        public double[] GetLinkConcentrationOverTime(int speciesIndex, int linkIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return NaNDoubleArray();
            }

            if (linkIndex < 0 || linkIndex >= HeaderSection.GetLinkCount())
            {
                return NaNDoubleArray();
            }

            return QualityResultsSection.GetLinkConcentrationOverTime(speciesIndex, linkIndex, FooterSection.GetResultStepCount());
        }

        /// <summary>
        /// Link counterpart of GetConcentrationForAllNodes; the NaN fallback has link-count length.
        /// </summary>
        public double[] GetConcentrationForAllLinks(int speciesIndex, int reportStepIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return NaNDoubleArray(HeaderSection.GetLinkCount());
            }

            if (reportStepIndex < 0 || reportStepIndex >= FooterSection.GetResultStepCount())
            {
                return NaNDoubleArray(HeaderSection.GetLinkCount());
            }

            return QualityResultsSection.GetAllLinkConcentrations(speciesIndex, reportStepIndex);
        }

        /// <summary>
        /// Checks all three indices, and any one out of range gives NaN instead of a read at a
        /// wrong offset.
        /// </summary>
        public double GetNodeConcentration(int speciesIndex, int nodeIndex, int reportStepIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return double.NaN;
            }

            if (nodeIndex < 0 || nodeIndex >= HeaderSection.GetNodeCount())
            {
                return double.NaN;
            }

            if (reportStepIndex < 0 || reportStepIndex >= FooterSection.GetResultStepCount())
            {
                return double.NaN;
            }

            return QualityResultsSection.GetNodeConcentration(speciesIndex, nodeIndex, reportStepIndex);
        }

        /// <summary>
        /// Link counterpart of GetNodeConcentration, with the link index checked against the
        /// header's link count.
        /// </summary>
        public double GetLinkConcentration(int speciesIndex, int linkIndex, int reportStepIndex)
        {
            if (speciesIndex < 0 || speciesIndex >= HeaderSection.GetQualityTypesCount())
            {
                return double.NaN;
            }

            if (linkIndex < 0 || linkIndex >= HeaderSection.GetLinkCount())
            {
                return double.NaN;
            }

            if (reportStepIndex < 0 || reportStepIndex >= FooterSection.GetResultStepCount())
            {
                return double.NaN;
            }

            return QualityResultsSection.GetLinkConcentration(speciesIndex, linkIndex, reportStepIndex);
        }

        /// <summary>
        /// Per-element statistics exist only in version 2 files. A version 1 file or an
        /// out-of-range species or node index gives NaN.
        /// </summary>
        public double GetNodeMinConcentration(int speciesIndex, int nodeIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (nodeIndex >= 0 && nodeIndex < HeaderSection.GetNodeCount())
                    {
                        return QualityResultsSection2.GetNodeMinConcentration(speciesIndex, nodeIndex);
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// The section returns the time as an integer. It is widened to double here so that NaN can
        /// mark a value that is not available.
        /// </summary>
        public double GetNodeTimeOfMinConcentration(int speciesIndex, int nodeIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (nodeIndex >= 0 && nodeIndex < HeaderSection.GetNodeCount())
                    {
                        return QualityResultsSection2.GetNodeTimeOfMinConcentration(speciesIndex, nodeIndex);
                    }
                }
            }

            return double.NaN;
        }

        public double GetNodeMaxConcentration(int speciesIndex, int nodeIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (nodeIndex >= 0 && nodeIndex < HeaderSection.GetNodeCount())
                    {
                        return QualityResultsSection2.GetNodeMaxConcentration(speciesIndex, nodeIndex);
                    }
                }
            }

            return double.NaN;
        }

        public double GetNodeTimeOfMaxConcentration(int speciesIndex, int nodeIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (nodeIndex >= 0 && nodeIndex < HeaderSection.GetNodeCount())
                    {
                        return QualityResultsSection2.GetNodeTimeOfMaxConcentration(speciesIndex, nodeIndex);
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Link counterpart of the node statistics getters, with the same version and index checks.
        /// </summary>
        public double GetLinkMinConcentration(int speciesIndex, int linkIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (linkIndex >= 0 && linkIndex < HeaderSection.GetLinkCount())
                    {
                        return QualityResultsSection2.GetLinkMinConcentration(speciesIndex, linkIndex);
                    }
                }
            }

            return double.NaN;
        }

        public double GetLinkTimeOfMinConcentration(int speciesIndex, int linkIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (linkIndex >= 0 && linkIndex < HeaderSection.GetLinkCount())
                    {
                        return QualityResultsSection2.GetLinkTimeOfMinConcentration(speciesIndex, linkIndex);
                    }
                }
            }

            return double.NaN;
        }

        public double GetLinkMaxConcentration(int speciesIndex, int linkIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (linkIndex >= 0 && linkIndex < HeaderSection.GetLinkCount())
                    {
                        return QualityResultsSection2.GetLinkMaxConcentration(speciesIndex, linkIndex);
                    }
                }
            }

            return double.NaN;
        }

        public double GetLinkTimeOfMaxConcentration(int speciesIndex, int linkIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    if (linkIndex >= 0 && linkIndex < HeaderSection.GetLinkCount())
                    {
                        return QualityResultsSection2.GetLinkTimeOfMaxConcentration(speciesIndex, linkIndex);
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// File-wide extremes for one species, read from the four-value range block of a version 2
        /// file. Only the species index is checked.
        /// </summary>
        public double GetMinNodeConcentration(int speciesIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    return QualityResultsSection2.GetMinNodeConcentration(speciesIndex);
                }
            }

            return double.NaN;
        }

        public double GetMaxNodeConcentration(int speciesIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    return QualityResultsSection2.GetMaxNodeConcentration(speciesIndex);
                }
            }

            return double.NaN;
        }

        public double GetMinLinkConcentration(int speciesIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    return QualityResultsSection2.GetMinLinkConcentration(speciesIndex);
                }
            }

            return double.NaN;
        }

        public double GetMaxLinkConcentration(int speciesIndex)
        {
            if (QualityResultsFile is QualityResultsFile2)
            {
                if (speciesIndex >= 0 && speciesIndex < HeaderSection.GetQualityTypesCount())
                {
                    return QualityResultsSection2.GetMaxLinkConcentration(speciesIndex);
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Fallback for the over-time queries, with one NaN per report step; for example, 24 steps
        /// give a 24-element array. GetResultStepCount is called on each loop test, and the footer
        /// caches the value after its first read.
        /// </summary>
        private double[] NaNDoubleArray()
        {
            double[] nanArray = new double[FooterSection.GetResultStepCount()];
            for (int i = 0; i < FooterSection.GetResultStepCount(); i++)
            {
                nanArray[i] = double.NaN;
            }

            return nanArray;
        }

        /// <summary>
        /// Fallback for the single-step, all-element queries, sized by the node or link count
        /// passed in.
        /// </summary>
        private double[] NaNDoubleArray(long elementCount)
        {
            double[] nanArray = new double[elementCount];
            for (int i = 0; i < elementCount; i++)
            {
                nanArray[i] = double.NaN;
            }

            return nanArray;
        }

        /// <summary>
        /// True once Open has created a file object.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (m_qualityResultsFile != null);
            }
        }

        private string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        private QualityResultsFile QualityResultsFile
        {
            get
            {
                return m_qualityResultsFile;
            }
        }
    }
}
