/*
 * Holds the file name, configuration and logger shared by derived property wrappers such as
 * AttributeWrapper.
 */
namespace VisBuildDotNET
{
	internal class CPropBase
	{
		public CPropBase(string filename, ConfigData config, Logger logger)
		{
			m_filename = filename;
			m_config = config;
			m_logger = logger;
		}

		protected ConfigData	m_config;
		protected string		m_filename;
		protected Logger		m_logger;
	}
}
