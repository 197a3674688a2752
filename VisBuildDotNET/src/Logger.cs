/*
 * Writes build messages through the builder, printing the project file name once before the first
 * message when one was given.
 */
using Interop = VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	internal class Logger
    {
		public Logger() { }

		public Logger(string projFile) { m_projFile = projFile; }

		public void LogIf(Interop.Builder builder, string message, ref bool msgShown)
		{
			// The caller's flag keeps a message to a single appearance, for example across several
			// replaced lines of one file.
			if (msgShown == false)
			{
				LogIf(builder, message);
				msgShown = true;
			}
		}

		public void LogIf(Interop.Builder builder, string message)
		{
			if (m_projFile != null && m_projShown == false)
			{
				builder.LogMessage(m_projFile + "...", false);
				m_projShown = true;
			}
			builder.LogMessage(message, false);
		}

		public bool ProjShown { get { return m_projShown; } set { m_projShown = value; } }

		private string m_projFile;
		private bool m_projShown;
	}
}
