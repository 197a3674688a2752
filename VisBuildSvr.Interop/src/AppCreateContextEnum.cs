using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VisBuildSvr.Interop
{
	//==========================================================================
	//    Enum:  AppCreateContextEnum
	//==========================================================================
	[Guid("88F2C1EC-F790-4D5B-9EEB-3CAAD3FFECAB")]
	public enum AppCreateContextEnum
	{
		vbldContextAutomation = 0,	// Application is running in Automation mode
		vbldContextGUI = 1,	// Application is running in VisBuildPro interactive mode.
		vbldContextCommandLine = 2,	// Application is running in command line mode.
		/// <summary>
		/// Not a mode. It is the number of modes, equal to one more than the highest valid value.
		/// </summary>
		vbldContextCount = 3,	// Number of application create context enum values.
	}
}
