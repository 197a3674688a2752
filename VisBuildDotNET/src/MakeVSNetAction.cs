/*
 * Runs one build step for a Visual Studio file as a COM-visible custom action: BuildStep reads the
 * step's settings into a ConfigData through InitConfig, then hands the file name to PropFactory.
 * When a property handler comes back, only versions and properties are written to that file and
 * the step succeeds; otherwise the file is processed as a Solution, whose result becomes the
 * step's status. Any exception is logged as an error and turns into a failed status. The builder
 * and step COM references are released on every exit, so neither may be used after BuildStep
 * returns.
 */
using System;
using System.IO;
using VisBuildSvr.Interop;
using System.Runtime.InteropServices;

namespace VisBuildDotNET
{
	[Guid("5C9CBE0D-2E97-4EE3-9842-64A47151D3D3"), ClassInterface(ClassInterfaceType.AutoDual)]
	public class MakeVSNetAction : ICustomAction
	{
		#region Public interface
		public StepStatusEnum BuildStep(Builder builder, IStep step)
		{
			try
			{
				ConfigData config = InitConfig(builder, step);
				if (config == null)
					return StepStatusEnum.vbldStepStatSkipped;
			
				Logger logger = new Logger();

				IProp prop = PropFactory.Create(config.Filename, config, logger);
				if (prop != null)
				{
					bool logged = false;

					// Versions are touched when either the set or the increment choice is on; a
					// blank log line follows only if something was written.
					if (config.SetVer || config.IncrVer)
					{
						if (prop.SetVersions(builder))
							logged = true;
					}	

					if (config.HasProperties && prop.SetProperties(builder))
							logged = true;

					if (logged == true)
						builder.LogMessage("", true);
					
					return StepStatusEnum.vbldStepStatSucceeded;
				}
				
				// No property handler came back for the file, so it is processed as a solution
				// instead.
				Solution solution = new Solution(config, builder);
				return solution.Process(builder);
			}
			catch (Exception ex)
			{
				builder.LogMessage2(ex.Message, LogLevelEnum.vbldLogLevelError, StepStatusEnum.vbldStepStatFailed, true);
			}
			finally
			{
				// Released in finally so the COM references are dropped on success, failure and
				// exception alike.
				Marshal.ReleaseComObject(builder);
				Marshal.ReleaseComObject(step);
			}
			
			return StepStatusEnum.vbldStepStatFailed;
		}
		#endregion // Public interface

		#region Private helpers
		private ConfigData InitConfig(Builder builder, IStep step)
		{
			int versionSel = (int)step.get_ExpProperty(builder, "VersionSel", (short)VarEnum.VT_I4);
			// The Version text is read only for a user-set version; any other choice passes an
			// empty string.
			string version = (versionSel == (int)VersionSel.vsUser ? (string)step.get_ExpProperty(builder, "Version", (short)VarEnum.VT_BSTR) : "");
			
			int baseAddrSel = (int)step.get_ExpProperty(builder, "BaseSel", (short)VarEnum.VT_I4);
			// Only baUser reads BaseAddr; baRandom still turns on base address setting below, but
			// with an empty address.
			string baseAddr = (baseAddrSel == (int)BaseAddressSel.baUser ? (string)step.get_ExpProperty(builder, "BaseAddr", (short)VarEnum.VT_BSTR) : "");
			
			string[] dllProps = new string[ConfigData.MAXPROPS];
			bool anyProps = false;
			for (int i = 0; i < ConfigData.MAXPROPS; i++)
			{
				bool propOn = (bool)step.get_ExpProperty(builder, "PropertyOn" + i, (short)VarEnum.VT_BOOL);
				// Slots whose PropertyOn flag is off stay null; if none is on, null is passed
				// instead of the array.
				if (propOn)
					dllProps[i] = (string)step.get_ExpProperty(builder, "Property" + i, (short)VarEnum.VT_BSTR);
				if (propOn)
					anyProps = true;
			}

			// Negative Force values are made positive, so -2 and 2 give the same setting.
			int force = Math.Abs((int)step.get_ExpProperty(builder, "Force", (short)VarEnum.VT_I4));
			
			return new ConfigData(
				(string)step.get_ExpProperty(builder, "Filename", (short)VarEnum.VT_BSTR),
				(string)step.get_ExpProperty(builder, "Config", (short)VarEnum.VT_BSTR),
				(bool)step.get_ExpProperty(builder, "NoBuild", (short)VarEnum.VT_BOOL),
				force,
				(bool)step.get_ExpProperty(builder, "Attr", (short)VarEnum.VT_BOOL),
				baseAddrSel != (int)BaseAddressSel.baNone,
				baseAddr,
				(string)step.get_ExpProperty(builder, "Options", (short)VarEnum.VT_BSTR),
				(string)step.get_ExpProperty(builder, "Location", (short)VarEnum.VT_BSTR),
				versionSel == (int)VersionSel.vsConfig,
				version,
				versionSel == (int)VersionSel.vsUser,
				(bool)step.get_ExpProperty(builder, "ProdVer", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "FileVer", (short)VarEnum.VT_BOOL),
				anyProps ? dllProps : null,
				(bool)step.get_ExpProperty(builder, "ShowCmd", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "AssemblyVer", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "IncrBuildNum", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "PostProcess", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "ReadOnly", (short)VarEnum.VT_BOOL),
				(bool)step.get_ExpProperty(builder, "ParseOutput", (short)VarEnum.VT_BOOL),
				(string)step.get_ExpProperty(builder, "TargDir", (short)VarEnum.VT_BSTR),
				(int)step.get_ExpProperty(builder, "LogLevel", (short)VarEnum.VT_I4),
				(bool)step.get_ExpProperty(builder, "ProjFlag", (short)VarEnum.VT_BOOL),
				(string)step.get_ExpProperty(builder, "MaxCPU", (short)VarEnum.VT_BSTR)
			);
		}
		#endregion // Private helpers
	}

	// The step's version choice: leave, increment, or set the user's Version.
	internal enum VersionSel { vsNone, vsConfig, vsUser }

	// The step's base address choice: leave, random, or the user's BaseAddr.
	internal enum BaseAddressSel { baNone, baRandom, baUser }
}
