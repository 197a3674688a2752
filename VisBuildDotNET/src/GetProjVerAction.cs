/*
 * Implements a build step that reads the file, product and assembly versions of a project or
 * source file, logs them and publishes them as global macros. The step's Filename is
 * macro-expanded and handed first to ProjectFactory, then to PropFactory if the extension is
 * unrecognized, and that object's getters supply the three strings. Any exception is logged as an
 * error and the step fails, while COM references are released on every exit.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Interop = VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	[ClassInterface(ClassInterfaceType.None), Guid("BEE2E8D8-9DEB-4E55-A286-E05705FB67CB")]
	public class GetProjVerAction : Interop.ICustomAction
    {
        public Interop.StepStatusEnum BuildStep(Interop.Builder builder, Interop.IStep step)
		{
            try
			{
                string filename = "";
                // A failed macro expansion returns its own status instead of throwing, and the
                // finally block still releases the COM references.
                if (!builder.ExpandMacros("Filename", (string)step["Filename"], ref filename, true))
                    return Interop.StepStatusEnum.vbldStepStatMacroError;
				if (!File.Exists(filename))
					throw new FileNotFoundException("Project file " + filename + " does not exist");

                IProjBase proj = ProjectFactory.Create(filename, null, null);
                if (proj == null)
                {
                    // No config or logger is passed here; AttributeWrapper's version getters read
                    // only the file name, so they do not touch either one.
                    proj = PropFactory.Create(filename, null, null);
                    if (proj == null)
                    {
                        throw new ArgumentException("Unrecognized file type");
                    }
                }

                string fileVer = proj.GetFileVersion();
                string prodVer = proj.GetProductVersion();
                string assVer = proj.GetAssemblyVersion();

				// In case a dedicated message line (in VDPROJ) for this info is required.
				builder.LogMessage2("Project file " + filename, Interop.LogLevelEnum.vbldLogLevelDetailed, Interop.StepStatusEnum.vbldStepStatNone, true);
				builder.LogMessage("File version = " + fileVer, true);
				// A missing attribute yields an empty string, so only the file version is always
				// logged, while the macros below are added even when their value is empty.
				if (prodVer.Length > 0)
					builder.LogMessage("Product version = " + prodVer, true);
				if (assVer.Length > 0)
					builder.LogMessage("Assembly version = " + assVer, true);

				// Add global macros that hold the file, product and assembly versions.
				builder.App.Macros[Interop.MacroTypeEnum.vbldMacroGlobal].Add("VSNET_PROJ_VER", fileVer,
					"", "The file version of the project for the last VS.NET Get Version action", false);
				builder.App.Macros[Interop.MacroTypeEnum.vbldMacroGlobal].Add("VSNET_PROD_VER", prodVer,
					"", "The product version of the project for the last VS.NET Get Version action", false);
				builder.App.Macros[Interop.MacroTypeEnum.vbldMacroGlobal].Add("VSNET_ASSEM_VER", assVer,
					"", "The assembly version of the project for the last VS.NET Get Version action", false);

				return(Interop.StepStatusEnum.vbldStepStatSucceeded);
			}
			catch (Exception x)
			{
				builder.LogMessage2(x.Message, Interop.LogLevelEnum.vbldLogLevelError, Interop.StepStatusEnum.vbldStepStatFailed, true);
			}
			finally
			{
				// Release COM references to the builder object all of which obtained through QueryInterface.
				Marshal.ReleaseComObject(builder);
				Marshal.ReleaseComObject(step);
			}
			return(Interop.StepStatusEnum.vbldStepStatFailed);
		}
	}
}
