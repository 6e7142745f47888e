/*
 * Describes one user-defined function: its name, the allowed range of argument counts, a result
 * type and a single calculate handler. A name change is trimmed, checked for uniqueness against
 * the owning collection's list, checked for legal characters, and then reported to the open
 * designer form as a selection index. The argument-count setters keep min no greater than max by
 * moving the other bound. The OnCalculate event holds only one handler.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BeldeDex
{
	// one user defined function/method
	#region class EkUDF
	[ToolboxItem(false), DesignTimeVisible(false), Serializable]
	public class EkUDF : System.ComponentModel.Component
	{
		/// <summary>
		/// Single handler slot: the event accessors replace or clear it and never combine
		/// delegates.
		/// </summary>
		internal EkUDFOnCalculate FOnCalculate;
		/// <summary>
		/// Set by the collection when the function is added, inserted or stored by index, and
		/// cleared when it is removed; while it is null, SetName skips both the uniqueness check
		/// and the designer notification.
		/// </summary>
		internal EkUDFCollection FOwnerCollection;
		internal string FName;
		internal ushort FArgMinCount;
		internal ushort FArgMaxCount;
		internal BraviTo.EkUDFResultType FResultType;

		#region protected internal bool CheckName(string s)
		/// <summary>
		/// Returns true when every character is an ASCII letter, an underscore, or a digit that is
		/// not first; an empty string passes because the loop never runs. Example: "_a1" passes,
		/// "1a" fails at index 0, "a-b" fails at '-'.
		/// </summary>
		protected internal bool CheckName(string s)
		{
			bool Result = true;
			int i;
			int n;
			char ch;
			n = s.Length;
			for (i = 0; i < n; i++)
			{
				ch = s[i];
				// CompareTo on char compares code values, so only the plain ASCII ranges match and
				// accented letters are rejected.
				if ((((ch.CompareTo('A') >= 0 && ch.CompareTo('Z') <= 0)) ||
				((ch.CompareTo('a') >= 0 && ch.CompareTo('z') <= 0)) ||
				(ch == '_') ||
				(ch.CompareTo('0') >= 0 && ch.CompareTo('9') <= 0 && i > 0)) == false)
				{
					Result = false;
					break;
				}
			}
			return Result;
		}
		#endregion protected internal bool CheckName(string s)

		#region protected internal void SetArgMinCount(ushort Value)
		/// <summary>
		/// Raising min above max lifts max with it: with min 0 and max 2, setting min 5 leaves both
		/// at 5.
		/// </summary>
		protected internal void SetArgMinCount(ushort Value)
		{
			if (FArgMinCount != Value)
			{
				FArgMinCount = Value;
				if (FArgMaxCount < FArgMinCount)
					FArgMaxCount = FArgMinCount;
			}
		}
		#endregion protected internal void SetArgMinCount(ushort Value)

		#region protected internal void SetArgMaxCount(ushort Value)
		/// <summary>
		/// Lowering max below min pulls min down: with min 3 and max 5, setting max 1 leaves both
		/// at 1.
		/// </summary>
		protected internal void SetArgMaxCount(ushort Value)
		{
			if (FArgMaxCount != Value)
			{
				FArgMaxCount = Value;
				if (FArgMinCount > FArgMaxCount)
					FArgMinCount = FArgMaxCount;
			}
		}
		#endregion protected internal void SetArgMaxCount(ushort Value)

		#region protected internal void SetName(System.String Value)
		protected internal void SetName(string Value)
		{

			// Trimmed before any comparison, so " Sum " is stored and compared as "Sum".
			Value = Value.Trim();
			if (string.Compare(FName, Value) == 0)
				return;
			// The owner check is skipped when only the letter case changes, because the
			// case-insensitive lookup would otherwise find this very function; renaming "sum" to
			// "SUM" passes, while renaming "sum" to "avg" throws if "AVG" already exists.
			if (FOwnerCollection != null && string.Compare(FName, Value, true) != 0)
				FOwnerCollection.CheckExceptionExistingName(Value);
			// Compare(Value, "") > 0 holds for any non-empty string, so an empty name is accepted
			// without the character check.
			if (string.Compare(Value, "") > 0 && CheckName(Value) == false)
				throw new Exception("Illegal function name " + Value);
			FName = Value;
			// The form receives this function's position in the collection, so it is told only
			// after the new name is stored.
			if (FOwnerCollection != null && FOwnerCollection.EkUDFList.DesignerForm != null)
				FOwnerCollection.EkUDFList.DesignerForm.SelectedChanged(FOwnerCollection.IndexOf(this));
		}
		#endregion protected internal void SetName(System.String Value)

		#region public EkUDFOnCalculate get_OnCalculate()
		/// <summary>
		/// Synchronized locks on this instance, so the accessors do not interleave with each other
		/// across threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkUDFOnCalculate get_OnCalculate()
		{
			return this.FOnCalculate;
		}
		#endregion public EkUDFOnCalculate get_OnCalculate()

		#region public void set_OnCalculate(EkUDFOnCalculate Value)
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnCalculate(EkUDFOnCalculate Value)
		{
			this.FOnCalculate = Value;
		}
		#endregion public void set_OnCalculate(EkUDFOnCalculate Value)

		#region [Browsable(false)] public EkUDFCollection OwnerCollection { get; }
		[Browsable(false)]
		public EkUDFCollection OwnerCollection
		{
			get
			{
				return this.FOwnerCollection;
			}
		}
		#endregion [Browsable(false)] public EkUDFCollection OwnerCollection { get; }

		#region public EkUDF()
		public EkUDF()
		{
			FOnCalculate = null;
			FOwnerCollection = null;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = BraviTo.EkUDFResultType.udfrEkReportVariable;
		}
		#endregion public EkUDF()

		#region public EkUDF(EkUDFCollection OwnerCollection_)
		public EkUDF(EkUDFCollection OwnerCollection_)
		{
			FOnCalculate = null;
			FOwnerCollection = OwnerCollection_;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = BraviTo.EkUDFResultType.udfrEkReportVariable;
		}
		#endregion public EkUDF(EkUDFCollection OwnerCollection_)

		#region [Browsable(true)] public System.String FunctionName { get; set; }
		[Browsable(true)]
		public string FunctionName
		{
			get
			{
				return this.FName;
			}
			set
			{
				this.SetName(value);
			}
		}
		#endregion [Browsable(true)] public System.String FunctionName { get; set; }
	
		#region [Browsable(true)] public ushort ArgMinCount { get; set; }
		[Browsable(true)]
		public ushort ArgMinCount
		{
			get
			{
				return this.FArgMinCount;
			}
			set
			{
				this.SetArgMinCount(value);
			}
		}
		#endregion [Browsable(true)] public ushort ArgMinCount { get; set; }
	
		#region [Browsable(true)] public ushort ArgMaxCount { get; set; }
		[Browsable(true)]
		public ushort ArgMaxCount
		{
			get
			{
				return this.FArgMaxCount;
			}
			set
			{
				this.SetArgMaxCount(value);
			}
		}
		#endregion [Browsable(true)] public ushort ArgMaxCount { get; set; }

		#region [Browsable(true)] public BraviTo.EkUDFResultType ResultType { get; set; }
		[Browsable(true)]
		public BraviTo.EkUDFResultType ResultType
		{
			get
			{
				return this.FResultType;
			}
			set
			{
				this.FResultType = value;
			}
		}
		#endregion [Browsable(true)] public BraviTo.EkUDFResultType ResultType { get; set; }

		#region public event EkUDFOnCalculate OnCalculate
		/// <summary>
		/// Adding overwrites whatever handler was there; removing clears the slot only when the
		/// same delegate is passed, and otherwise does nothing.
		/// </summary>
		public event EkUDFOnCalculate OnCalculate
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{ this.set_OnCalculate(value); }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (this.get_OnCalculate() != value)
					return;
				this.set_OnCalculate(null);
			}
		}
		#endregion public event EkUDFOnCalculate OnCalculate
	}
	#endregion class EkUDF
}
