using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Syrofen.Calculations.Pressure.QualityResultsReader
{
    /// <summary>
    /// Base for sections that share one BinaryReader over the whole file. Every read first seeks to
    /// an absolute offset from the start, because other sections move the same stream between
    /// calls.
    /// </summary>
    public abstract class FileSectionBase
    {
        protected const int MAGIC_NUMBER = 518134321;
        private long m_sectionOffset;
        private BinaryReader m_binaryReader;
        private Stream m_stream;

        /// <summary>
        /// sectionOffset is the absolute byte position where the section begins. SectionEnd adds
        /// SectionSize to it.
        /// </summary>
        public FileSectionBase(long sectionOffset, BinaryReader binaryReader)
        {
            m_sectionOffset = sectionOffset;
            m_binaryReader = binaryReader;
        }

        protected int ReadInt32(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return Reader.ReadInt32();
        }

        protected long ReadInt64(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return Reader.ReadInt64();
        }

        protected bool ReadBool(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return Reader.ReadBoolean();
        }

        protected float ReadFloat(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return Reader.ReadSingle();
        }

        protected double ReadDouble(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return Reader.ReadDouble();
        }

        /// <summary>
        /// The layout is a 4-byte length followed by that many ASCII bytes, so the text starts at
        /// offset + 4.
        /// </summary>
        protected string ReadCharString(long offset)
        {
            int size = ReadStringSize(offset);
            return ReadCharString(offset + sizeof(int), size);
        }

        protected string ReadCharString(long offset, int size)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            byte[] bytes = Reader.ReadBytes(size);
            // ASCII decoding turns bytes above 127 into '?'.
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Reads exactly size bytes and keeps only those before the first zero byte. If there is no
        /// zero byte, the whole field is kept.
        /// </summary>
        protected string ReadFixedSizeCharString(long offset, int size)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            byte[] bytes = Reader.ReadBytes(size);
            // ReadBytes returns fewer than size bytes at the end of the stream, so the scan is
            // limited to the bytes actually read.
            int termNullPosition = Math.Max(0, Math.Min(size, bytes.Length));
            for (int i = 0; i < termNullPosition; i++)
            {
                if (bytes[i] == 0)
                {
                    termNullPosition = i;
                    break;
                }
            }

            byte[] trimmedBytes = new byte[termNullPosition];
            for (int i = 0; i < termNullPosition; i++)
            {
                trimmedBytes[i] = bytes[i];
            }

            return Encoding.ASCII.GetString(trimmedBytes);
        }

        protected int ReadStringSize(long offset)
        {
            Stream.Seek(offset, SeekOrigin.Begin);
            return ReadInt32(offset);
        }

        private int Read7BitEncodedInt()
        {
            byte currentByte;
            int value = 0;
            int shift = 0;
            do
            {
                if (shift == 35)
                {
                    throw new FormatException("Format_Bad7BitInt32");
                }
                currentByte = Reader.ReadByte();
                value |= (currentByte & 0x7f) << shift;
                shift += 7;
            }
            while ((currentByte & 0x80) != 0);
            return value;
        }

        public abstract void InitializeSection();

        /// <summary>
        /// For example, a section at offset 0 with size 20 ends at 20, where the next section
        /// starts.
        /// </summary>
        public long SectionEnd
        {
            get
            {
                return SectionOffset + SectionSize;
            }
        }

        public abstract long SectionSize
        {
            get;
        }

        protected long SectionOffset
        {
            get
            {
                return m_sectionOffset;
            }
        }

        protected long Position
        {
            get 
            { 
                return Stream.Position; 
            }
        }

        protected BinaryReader Reader
        {
            get 
            { 
                return m_binaryReader; 
            }
        }

        protected Stream Stream
        {
            get
            {
                if (m_stream == null)
                {
                    // Cached on first use; this is the stream the reader was built over.
                    m_stream = Reader.BaseStream;
                }

                return m_stream;
            }
        }
    }
}
