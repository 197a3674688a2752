using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;

namespace VisBuildSvr.Interop
{
	/// <summary>
	/// Enum values cross the COM boundary as plain integers, so each member value must stay equal
	/// to the server's numbering; renumbering breaks callers with no compile error.
	/// </summary>
	[Guid("E0A31415-A570-4F5F-BE69-26F0DAEE24E5")]
	public enum LogLevelEnum
	{
		/// <summary>
		/// None is -1 so it sorts below Error; treating the members as ordered levels relies on
		/// Error through Diagnostic staying 0 to 4.
		/// </summary>
		vbldLogLevelNone = -1,
		vbldLogLevelError = 0,
		vbldLogLevelWarning = 1,
		vbldLogLevelNormal = 2,
		vbldLogLevelDetailed = 3,
		vbldLogLevelDiagnostic = 4,
		/// <summary>
		/// Count equals the number of real levels (0 to 4) and is a bound for range checks, not a
		/// level to set.
		/// </summary>
		vbldLogLevelCount = 5,
	}

	[Guid("44C5245D-1FAA-4897-AB08-ACBAEBB1A83E")]
	public enum MacroTypeEnum
	{
		/// <summary>
		/// All is -1 so it stays outside the 0-based range of real macro types and can be used as a
		/// filter for every type.
		/// </summary>
		vbldMacroAll = -1,
		vbldMacroTemporary = 0,
		vbldMacroProject = 1,
		vbldMacroGlobal = 2,
		vbldMacroSystem = 3,
		/// <summary>
		/// Count equals the number of real macro types (0 to 3); it is a bound, not a macro type.
		/// </summary>
		vbldMacroCount = 4,
	}

	/// <summary>
	/// The type library hides this enum and ModificationTypeEnum but not the other enums
	/// here.
	/// </summary>
	[Guid("CD921FA0-6864-473A-A26D-779E9052EF88")]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public enum MacroFilterEnum
	{
		vbldMacroFilterEnvVar	= 0,
	}

	[Guid("574E327F-CABF-42A7-B151-993E53EED81E")]
	public enum OutputLocEnum
	{
		vbldOutputNone = 0,
		vbldOutputStdout = 1,
		vbldOutputFile = 2,
		/// <summary>
		/// Count equals the number of real output locations (0 to 2) and is not itself a valid
		/// location.
		/// </summary>
		vbldOutputCount = 3,
	}

	[Guid("F47C8128-62E8-41F9-95D0-05E762FEBA9D")]
	public enum RedirectInputEnum
	{
		vbldRedirInputNone = 0,
		vbldRedirInputFile = 1,
		vbldRedirInputString = 2,
		/// <summary>
		/// Count equals the number of real redirect modes (0 to 2) and is not itself a valid mode.
		/// </summary>
		vbldRedirInputCount = 3,
	}

	[Guid("6332BC89-195E-4DEE-AE54-55D5A8D8EE04")]
	public enum ProjectStatusSaveOptionsEnum
	{
		/// <summary>
		/// UseDefault is 1 while Include is -1, which matches COM VARIANT_BOOL true, and Exclude is
		/// 0, which matches false, so a boolean passed through COM falls on Include or Exclude and
		/// never on UseDefault.
		/// </summary>
		vbldSaveStatusUseDefault = 1,
		vbldSaveStatusInclude = -1,
		vbldSaveStatusExclude = 0,
	}

	[Guid("E741003B-CB42-4498-A418-915C71E89ACF")]
	public enum RuleComparisonEnum
	{
		/// <summary>
		/// None is -1, outside the 0-based range of comparisons, and Count (8) is the bound for
		/// range checks.
		/// </summary>
		vbldRuleNone = -1,
		vbldRuleUndefined = 0,
		vbldRuleDefined = 1,
		vbldRuleContains = 2,
		vbldRuleEqual = 3,
		vbldRuleNotEqual = 4,
		vbldRuleDoesNotContain = 5,
		vbldRuleTrue = 6,
		vbldRuleFalse = 7,
		vbldRuleCount = 8
	}

	[Guid("DBD988B6-EC4C-4239-8098-B230785E23BB")]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public enum ModificationTypeEnum
	{
		/// <summary>
		/// These values stay 0 to 3 with Count as the bound; a handler that switches on them
		/// depends on that numbering.
		/// </summary>
		vbldModAdd = 0,
		vbldModUpdate = 1,
		vbldModDelete = 2,
		vbldModGlobalsLoaded = 3,
		vbldModCount = 4
	}

	//************************************************************************
	//* IStep Interface
	//************************************************************************
	[Guid("539D94F9-2D07-4367-A63A-376762C12B8B")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IStep
	{
      // Returns the steps collection that contains this step object.
      [DispId(1610743808)]
      ISteps Parent{[return: MarshalAs(UnmanagedType.Interface)] get;}

      // Returns the type of this step object.
      [DispId(1610743809)]
      StepTypeEnum Type{get;}

      // Queries the index of the step in the Project steps collection.
      [DispId(1610743810)]
      int Index{get; }

      // Queries the step ID.
      [DispId(1610743811)]
      int ID{get;}

      // Queries/Sets the step action.
      [DispId(1610743812)]
      string Action
      {
         // Each accessor repeats its property's DispId; late-bound callers dispatch on the id, so
         // the id on the property and on its accessors must match.
         [DispId(1610743812)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743812)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step name.
      [DispId(0)]
      string Name
      {
         // DispId 0 makes Name the default member, so a late-bound client that reads the step
         // object as a value gets the name.
         [DispId(0)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(0)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step profile string.
      [DispId(1610743816)]
      string Profile
      {
         [DispId(1610743816)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743816)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step script.
      [DispId(1610743818)]
      string Script
      {
         [DispId(1610743818)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743818)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets whether this step is checked.
      [DispId(1610743820)]
      bool Checked
      {
         [DispId(1610743820)]
         get;
         [DispId(1610743820)]
         [param: In]
         set;
      }

      // Queries/Sets whether this step is expanded.
      [DispId(1610743822)]
      bool Expanded
      {
         [DispId(1610743822)]
         get;
         [DispId(1610743822)]
         [param: In]
         set;
      }

      // Queries/Sets the step indent level.
      [DispId(1610743824)]
      int Indent
      {
         [DispId(1610743824)]
         get;
         [DispId(1610743824)]
         [param: In]
         set;
      }

      // Queries/Sets the step description.
      [DispId(1610743826)]
      string Description
      {
         [DispId(1610743826)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743826)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step rule expression string.
      [DispId(1610743828)]
      string RuleExpression
      {
         [DispId(1610743828)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743828)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step rule comparison.
      [DispId(1610743830)]
      RuleComparisonEnum RuleComparison
      {
         [DispId(1610743830)]
         get;
         [DispId(1610743830)]
         [param: In]
         set;
      }

      // Queries/Sets the step rule comparison string.
      [DispId(1610743832)]
      string RuleCompareTo
      {
         [DispId(1610743832)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743832)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step rule repeat.
      [DispId(1610743834)]
      bool RuleRepeat
      {
         [DispId(1610743834)]
         get;
         [DispId(1610743834)]
         [param: In]
         set;
      }

      // Queries/Sets the step build status.
      [DispId(1610743836)]
      StepStatusEnum BuildStatus
      {
         [DispId(1610743836)]
         get;
         [DispId(1610743836)]
         [param: In]
         set;
      }

      // Queries/Sets whether to continue project building when this step fails.
      [DispId(1610743838)]
      bool ContinueOnFailure
      {
         [DispId(1610743838)]
         get;
         [DispId(1610743838)]
         [param: In]
         set;
      }

      // Queries/Sets whether to build the failure subroutine in the session's steps collection when this step fails.
      [DispId(1610743840)]
      bool BuildFailureStepsOnFailure
      {
         [DispId(1610743840)]
         get;
         [DispId(1610743840)]
         [param: In]
         set;
      }

      // Queries/Sets the failure steps subroutine name.
      [DispId(1610743842)]
      string FailureSubroutine
      {
         [DispId(1610743842)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743842)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets one-time-only project logging for this step.
      [DispId(1610743844)]
      bool NoLogging
      {
         [DispId(1610743844)]
         get;
         [DispId(1610743844)]
         [param: In]
         set;
      }

      // Returns a specific property of the step by name. (deprecated)
      [DispId(1610743846)]
      [IndexerName("Property")]
      object this[[In] [MarshalAs(UnmanagedType.BStr)] string Name]
      {
         // Values go through as VARIANTs, so the returned object's runtime type depends on the
         // stored property.
         [DispId(1610743846)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
         [DispId(1610743846)]
         [param: In] [param: MarshalAs(UnmanagedType.Struct)]
         set;
      }

      // Returns the value of a specific step property with a specified value type.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [return: MarshalAs(UnmanagedType.Struct)]
      [DispId(1610743848)]
      object get_PropertyEx([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] short vartype);

      /// <summary>
      /// Reads a property through the given Builder object; the optional vartype defaults to
      /// VT_BSTR, so the value is returned as a string unless another type is asked for.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [return: MarshalAs(UnmanagedType.Struct)]
      [DispId(1610743849)]
      object get_ExpProperty([In] [MarshalAs(UnmanagedType.Interface)] Builder buildObj, [In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] short vartype = (short)VarEnum.VT_BSTR);
      
      /// <summary>
      /// Read-only VARIANT; its content type is not fixed by this declaration.
      /// </summary>
      [DispId(1610743850)]
      object Properties
      {
         [DispId(1610743850)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
      }

      // Queries/Sets the step command string.
      [DispId(1610743851)]
      string Command
      {
         [DispId(1610743851)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743851)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step start in directory.
      [DispId(1610743853)]
      string StartIn
      {
         [DispId(1610743853)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743853)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets the step command execution output redirection to stdout or a file.
      [DispId(1610743855)]
      OutputLocEnum OutputFrom
      {
         // Holds an OutputLocEnum value; OutputFile only matters when this is the file location.
         [DispId(1610743855)]
         get;
         [DispId(1610743855)]
         [param: In]
         set;
      }

      // Queries/Sets the command execution output redirection file.
      [DispId(1610743857)]
      string OutputFile
      {
         // Used together with OutputFrom set to the file location and with DelOutputFile.
         [DispId(1610743857)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743857)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Queries/Sets whether to remove the redirected output file when done.
      [DispId(1610743859)]
      bool DelOutputFile
      {
         [DispId(1610743859)]
         get;
         [DispId(1610743859)]
         [param: In]
         set;
      }

      // Queries/Sets whether to run the command shell with a window visible.
      [DispId(1610743861)]
      bool Window
      {
         [DispId(1610743861)]
         get;
         [DispId(1610743861)]
         [param: In]
         set;
      }
    
      // Queries/Sets whether to wait for the command to return.
      [DispId(1610743863)]
      bool Wait
      {
         [DispId(1610743863)]
         get;
         [DispId(1610743863)]
         [param: In]
         set;
      }

      // Queries/Sets the successful codes list for run, execute, or command steps.
      [DispId(1610743865)]
      string SuccessCodes
      {
         // Held as one string, not a typed list; its format is interpreted by the server.
         [DispId(1610743865)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [DispId(1610743865)]
         [param: In] [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      // Sets a specific step property with named boolean flag to indicate whether the property value should be encrypted if it is a string property.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(1610743867)]
      void set_Property2([In] [MarshalAs(UnmanagedType.BStr)] string Name, 
                            [In] bool encrypt, 
                            [In][MarshalAs(UnmanagedType.Struct)] object ret);

      // Returns a specific step property with a named boolean flag.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [return: MarshalAs(UnmanagedType.Struct)]
      [DispId(1610743867)]
      object get_Property2([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] bool encrypt);
   }

   //************************************************************************
   //* ISteps Interface
   //************************************************************************
	[Guid("BD7BB949-3100-4EBC-8BFA-7CA673AFE470")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface ISteps : IEnumerable
	{
      // Returns the Project object.
      [DispId(1610743808)]
      IProject Parent{[return: MarshalAs(UnmanagedType.Interface)] get;}

      // Returns the step object type.
      [DispId(1610743809)]
      StepTypeEnum Type{get;}

      // Adds a new step to the steps collection and returns the new Step object.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743810)]
      [return: MarshalAs(UnmanagedType.Interface)]
      IStep Add([In] [MarshalAs(UnmanagedType.BStr)] string Action, [In] int Index = -1);

      // Removes the provided step from the steps collection by index value.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743811)]
      void Remove([In] int Index);

      // Removes all the step objects from the steps collection.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743812)]
      void Clear();

      // Queries the encryption level of the project and its steps.
      [DispId(1610743813)]
      EncryptionLevelEnum Encryption{[TypeLibFunc(TypeLibFuncFlags.FHidden)] get;}

      // Returns the Step object at the specified index in the steps collection.
      [DispId(0)]
      [IndexerName("Item")]
      IStep this[[In] int Index]
      {
         // Indexed default member (DispId 0), so a late-bound client can write steps(i); the index
         // base is set by the server.
         [DispId(0)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }

      // Returns the number of steps in the session step collection.
      [DispId(1610743815)]
      int Count{get;}

      // Returns an enumerator for the step collection.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(-4)]
      [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
      [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
      new System.Collections.IEnumerator GetEnumerator();

      // Inserts steps from an XML string into the steps collection at the specified index and indent level.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743817)]
      [TypeLibFunc(TypeLibFuncFlags.FHidden)]
      int InsertXML([In] [MarshalAs(UnmanagedType.BStr)] string xmlstr, [In] int Index, [In] int Indent);

      // Returns whether the session steps have been modified since the last load or save.
      [DispId(1610743818)]
      bool IsModified{get;}

      // Loads the steps session from the session file specified.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743819)]
      void Load([In] [MarshalAs(UnmanagedType.BStr)] string filename = "", [In] bool Clear = true);

      // Saves the steps session to the session file specified.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743820)]
      void Save([In] [MarshalAs(UnmanagedType.BStr)] string filename = "");

      // Saves the steps session to the session file specified.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743821)]
      void SaveEx([In] [MarshalAs(UnmanagedType.BStr)] string filename = "", [In] bool persistExpandCollapse = false);

      /// <summary>
      /// Read-only here, unlike the writable Name on IStep.
      /// </summary>
      [DispId(1610743822)]
      string Name
      {
         [DispId(1610743822)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }

      /// <summary>
      /// Looks a step up by its ID, which differs from its Index; Index can change as steps are
      /// added or removed.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1610743823)]
      [return: MarshalAs(UnmanagedType.Interface)]
      IStep Find([In] int ID);
   }
}
