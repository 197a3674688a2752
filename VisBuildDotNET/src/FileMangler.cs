using System;
using System.IO;
using System.Linq;
using System.Text;

namespace VisBuildDotNET
{
	/// <summary>
	/// Mangle a file.
	/// </summary>
	internal class FileMangler : IDisposable
	{
		/// <summary>
		/// Reads the original while writing a "&lt;name&gt;.tmp" copy. On Dispose the copy replaces
		/// the original only if Keep was called, otherwise it is deleted.
		/// </summary>
		public FileMangler(string filename, bool readOnly)
		{
			m_filename = filename;
			m_tempFile = m_filename + ".tmp";
			try
			{
				// Remember whether the file was read-only so the attribute can be restored.
				if (readOnly)
					m_readOnly = !((File.GetAttributes(filename) & FileAttributes.ReadOnly) == 0);

                // Sniff the encoding from the start of the file.
                Encoding inEncoding = Encoding.Default;
				Stream fi = File.OpenRead(filename);
				m_fin = new StreamReader(fi, inEncoding);
                if (fi.Length > 0)
                {
                    // Reading up to 1024 chars lets the reader detect a byte-order mark. The
                    // stream is rewound so FileIn starts at the beginning, and the output reuses
                    // the detected encoding.
                    StreamReader sniffer = new StreamReader(fi, Encoding.Default);
                    sniffer.Read(new char[1024], 0, Math.Min(Math.Abs((int) fi.Length), 1024));
                    inEncoding = sniffer.CurrentEncoding;
                    // A file without a byte-order mark is written without one, even where the
                    // default encoding is UTF-8 with a mark (Mono).
                    byte[] mark = new byte[inEncoding.GetPreamble().Length];
                    fi.Seek(0, SeekOrigin.Begin);
                    fi.Read(mark, 0, mark.Length);
                    if (!mark.SequenceEqual(inEncoding.GetPreamble()))
                        inEncoding = new UTF8Encoding(false);
                    fi.Seek(0, SeekOrigin.Begin);
                }

                var writeStream = File.Create(m_tempFile);
                m_fout = new StreamWriter(writeStream, inEncoding);
			}
			catch (Exception)
			{
				// Don't want to hold files open if an exception occurs while opening the second.
				Close();
				FileEx.Kill(m_tempFile);
				throw;
			}
		}

		public StreamReader FileIn { get { return m_fin; } }
		public StreamWriter FileOut { get { return m_fout; } }

		public void Keep() { m_keep = true; }

		void Close()
		{
			if (m_fin != null)
				m_fin.Close();
			if (m_fout != null)
				m_fout.Close();
		}

		public void Dispose()
		{
			Close();
			if (m_keep)
			{
				// Kill clears read-only, so a read-only original can still be replaced.
				FileEx.Kill(m_filename);
				File.Move(m_tempFile, m_filename);
				// Restore the read-only attribute of the target.
				if (m_readOnly)
					File.SetAttributes(m_filename, File.GetAttributes(m_filename) | FileAttributes.ReadOnly);
			}
			else
				FileEx.Kill(m_tempFile);
		}

		private bool m_keep;
		private bool m_readOnly;
		private StreamReader m_fin;
		private StreamWriter m_fout;
		private string m_filename;
		private string m_tempFile;
	}
}
