using System;
using System.IO;
using System.DirectoryServices;
using System.Text.RegularExpressions;

namespace VisBuildDotNET
{
	internal class VirDir
	{
		/// <summary>
		/// Converts an HTTP URI to a filename.
		/// </summary>
		/// <param name="url">URL to a virtual project</param>
		/// <returns>The results of the conversion. If the URI is invalid, it
		/// will return the original URI.</returns>
		public static string ConvertURI(string url)
		{
			try
			{
				Uri uri = new Uri(url);
				string requestFile = System.Web.HttpUtility.UrlDecode(
					uri.LocalPath.Substring(1));

				// Only a request naming a file with an extension is looked up; a bare folder URL
				// is returned as is.
				if (Path.GetExtension(requestFile).Length > 0)
				{
					// go to the IIS metabase
					DirectoryEntry baseDir = new DirectoryEntry("IIS://" +
						uri.Host + "/W3SVC");

					foreach (DirectoryEntry site in baseDir.Children)
					{
						if (String.Compare(site.SchemaClassName, "IIsWebServer",
							true) == 0 && PortMatches(site, uri.Port))
						{
							// look for the root directory for the site
							foreach (DirectoryEntry dir in site.Children)
							{
								// first check for a project relative to the virtual
								// root directory
								if (String.Compare(dir.SchemaClassName,
									"IIsWebVirtualDir", true) == 0 &&
									String.Compare(dir.Name, "Root", true) == 0)
								{
									string filename = FindProject(dir, requestFile, url);

									if (filename.Length > 0)
									{
										return filename;
									}
								}

								// then search any virtual sub-directories
								string file = FindVirDir(dir, url, requestFile);

								if (file.Length > 0)
								{
									return file;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return url;
		}

		private static string FindProject(DirectoryEntry dir,
			string basePath, string url)
		{
			// get the physical path to this project
			string dirPath = PropertyValue(dir, "Path");

			if (dirPath.Length > 0)
			{
				// look for the project in the root virtual dir classified by the
				// project's name and extension, dropping the nesting structure
				// of the url as necessary
				while (true)
				{
					string filePath = Path.Combine(dirPath, basePath);

					if (File.Exists(filePath))
					{
						return filePath;
					}

					// see if we can remove a part of the nesting structure
					int sep = basePath.IndexOfAny("/\\".ToCharArray());

					if (sep >= 0)
					{
						basePath = basePath.Remove(0, sep + 1);
					}
					else
					{
						break;
					}
				}
			}

			return "";
		}

		private static string FindVirDir(DirectoryEntry de, string url,
			string basePath)
		{
			// LookForVirDir recursively until it's finds or runs out of sub-
			// directories
			foreach (DirectoryEntry dir in de.Children)
			{
				if (String.Compare(dir.SchemaClassName, "IIsWebVirtualDir", true) == 0)
				{
					string filename = FindProject(dir, basePath, url);

					if (filename.Length > 0)
					{
						return filename;
					}

					filename = FindVirDir(dir, url, basePath);

					if (filename.Length > 0)
					{
						return filename;
					}
				}
			}

			return "";
		}

		private static string PropertyValue(DirectoryEntry site, string name)
		{
			try
			{
				// get the first value of the property
				PropertyValueCollection pvcPath = site.Properties[name];
				if (pvcPath != null && pvcPath.Count > 0)
				{
					object o = pvcPath[0];
					if (o != null)
					{
						return o.ToString();
					}
				}
			}
			catch (Exception)
			{
			}

			return "";
		}

		private static bool PortMatches(DirectoryEntry site, int port)
		{
			Regex reBindings = new Regex(@"(.*:)(?<port>\d+)(:.*)");

			Match m = reBindings.Match(PropertyValue(site, "ServerBindings"));
			if (m.Success && Int32.Parse(m.Groups["port"].Value) == port)
			{
				return true;
			}

			m = reBindings.Match(PropertyValue(site, "SecureBindings"));
			if (m.Success && Int32.Parse(m.Groups["port"].Value) == port)
			{
				return true;
			}

			return false;
		}
	}
}
