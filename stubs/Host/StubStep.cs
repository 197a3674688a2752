// A stand-in for the host build server's step object: it holds the step's properties and
// gives them as the host does, raw or with macros expanded and converted.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VisBuildSvr.Interop;

namespace VisBuildHost
{
	public class StubStep : IStep
	{
		readonly Dictionary<string, string> m_props;

		public StubStep(Dictionary<string, string> props)
		{
			m_props = props;
		}

		public object this[string Name]
		{
			get { return m_props.TryGetValue(Name, out string value) ? value : ""; }
			// Setting a property throws here, while the host's step stores the value; reading is
			// all this stub supports.
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Expands the property's macros and converts it to the VARIANT type asked for; an unset
		/// property gives 0, false or "".
		/// </summary>
		public object get_ExpProperty(Builder buildObj, string Name, short vartype = 8)
		{
			string value = "";
			if (m_props.TryGetValue(Name, out string raw) && !buildObj.ExpandMacros(Name, raw, ref value, true))
				throw new ArgumentException("Unable to expand property '" + Name + "'");
			switch ((VarEnum)vartype)
			{
				case VarEnum.VT_I4:
					return value.Length == 0 ? 0 : int.Parse(value);
				case VarEnum.VT_BOOL:
					return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
				default:
					return value;
			}
		}

		/// <summary>
		/// Each member from here down throws NotImplementedException, unlike the host's step, which
		/// returns its settings. An action run under this stub may use only the indexer and
		/// get_ExpProperty.
		/// </summary>
		public ISteps Parent => throw new NotImplementedException();
		public StepTypeEnum Type => throw new NotImplementedException();
		public int Index => throw new NotImplementedException();
		public int ID => throw new NotImplementedException();
		public string Action { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Name { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Profile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Script { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool Checked { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool Expanded { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public int Indent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Description { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string RuleExpression { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public RuleComparisonEnum RuleComparison { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string RuleCompareTo { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool RuleRepeat { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public StepStatusEnum BuildStatus { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool ContinueOnFailure { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool BuildFailureStepsOnFailure { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string FailureSubroutine { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool NoLogging { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public object get_PropertyEx(string Name, short vartype) => throw new NotImplementedException();
		public object Properties => throw new NotImplementedException();
		public string Command { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string StartIn { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public OutputLocEnum OutputFrom { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OutputFile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool DelOutputFile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool Window { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool Wait { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string SuccessCodes { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public void set_Property2(string Name, bool encrypt, object ret) => throw new NotImplementedException();
		public object get_Property2(string Name, bool encrypt) => throw new NotImplementedException();
	}
}
