/*
 * Typed list of EkUDF items belonging to one EkUDFList, keeping each item's owner back-reference
 * in step with membership. CollectionBase hooks reject anything that is not an EkUDF, and they
 * reject an insert or replacement whose non-empty name already exists in the owning list, ignoring
 * case. Add skips an item that is already present and then returns -1.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BeldeDex
{
	// collection of EkUDF
	#region class EkUDFCollection
	[Serializable]
	public class EkUDFCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Owning list; the name-uniqueness checks look names up through it.
		/// </summary>
		internal EkUDFList FEkUDFList;

		#region internal EkUDF GetEkUDF(int Index)
		internal EkUDF GetEkUDF(int Index)
		{
			return (EkUDF)List[Index];
		}
		#endregion internal EkUDF GetEkUDF(int Index)

		#region internal void SetEkUDF(int Index, EkUDF Value)
		/// <summary>
		/// The assignment runs OnValidate and OnSet before the store, so a rejected value leaves
		/// both the slot and its owner link unchanged; the owner is set only after a successful
		/// store.
		/// </summary>
		internal void SetEkUDF(int Index, [In] EkUDF Value)
		{
			List[Index] = Value;
			Value.FOwnerCollection = this;
		}
		#endregion internal void SetEkUDF(int Index, EkUDF Value)

		#region internal void VerifyType(object Value)
		internal void VerifyType(object Value)
		{
			if ((Value is EkUDF) == false)
				throw new Exception("Invalid Type - EkUDF list item expected");
		}
		#endregion internal void VerifyType(object Value)

		#region protected override void OnInsert(int Index, object Value)
		/// <summary>
		/// Called by CollectionBase before the item is stored, for both Add and Insert, so a
		/// duplicate name throws and leaves the list unchanged.
		/// </summary>
		protected override void OnInsert(int Index, object Value)
		{
			VerifyType(Value);
			CheckExceptionExistingName((Value as EkUDF).FunctionName);
			((EkUDF)(Value)).FOwnerCollection = this;
		}
		#endregion protected override void OnInsert(int Index, object Value)

		#region protected override void OnRemove(int Index, object Value)
		/// <summary>
		/// Called before the item leaves the list; the item then no longer belongs to any
		/// collection, which turns off its own name checks.
		/// </summary>
		protected override void OnRemove(int Index, object Value)
		{
			base.OnRemove(Index, Value);
			((EkUDF)(Value)).FOwnerCollection = null;
		}
		#endregion protected override void OnRemove(int Index, object Value)

		#region protected override void OnSet(int Index, object OldValue, object NewValue)
		/// <summary>
		/// If the new name matches the old one ignoring case, the check is skipped because the item
		/// holding that name is the one being replaced. The old item loses its owner here, and
		/// SetEkUDF links the new one after the store.
		/// </summary>
		protected override void OnSet(int Index, object OldValue, object NewValue)
		{
			VerifyType(NewValue);
			if (string.Compare((OldValue as EkUDF).FunctionName, (NewValue as EkUDF).FunctionName, true) != 0)
				CheckExceptionExistingName((NewValue as EkUDF).FunctionName);
			((EkUDF)(OldValue)).FOwnerCollection = null;
		}
		#endregion protected override void OnSet(int Index, object OldValue, object NewValue)

		#region protected override void OnValidate(object Value)
		protected override void OnValidate(object Value)
		{
			VerifyType(Value);
		}
		#endregion protected override void OnValidate(object Value)

		#region public int Add(EkUDF Value)
		/// <summary>
		/// List.Contains compares items with Equals, so the same instance cannot be added twice.
		/// Example: adding f twice returns 0 and then -1.
		/// </summary>
		public int Add(EkUDF Value)
		{
			int Result = -1;
			if (List.Contains(Value) == false)
			{
				Result = List.Add(Value);
				Value.FOwnerCollection = this;
			}
			return Result;
		}
		#endregion public int Add(EkUDF Value)

		#region public int IndexOf(EkUDF Value)
		public int IndexOf(EkUDF Value)
		{
			return List.IndexOf(Value);
		}
		#endregion public int IndexOf(EkUDF Value)

		#region public void Insert(int Index, EkUDF Value)
		public void Insert(int Index, EkUDF Value)
		{
			List.Insert(Index, Value);
		}
		#endregion public void Insert(int Index, EkUDF Value)

		#region public void Remove(EkUDF Value)
		public void Remove(EkUDF Value)
		{
			List.Remove(Value);
			Value.FOwnerCollection = null;
		}
		#endregion public void Remove(EkUDF Value)

		#region public EkUDFCollection(EkUDFList FnList)
		public EkUDFCollection(EkUDFList FnList)
		{
			FEkUDFList = FnList;
		}
		#endregion public EkUDFCollection(EkUDFList FnList)

		#region public void CheckExceptionExistingName(string Value)
		/// <summary>
		/// Empty names never clash, because Compare(Value, "") &gt; 0 is false only for the empty
		/// string. Otherwise the name is looked up with the list's search, which ignores case and
		/// surrounding spaces. Callers in EkUDF and OnSet skip this check when only the case
		/// changes.
		/// </summary>
		public void CheckExceptionExistingName(string Value)
		{
			if (string.Compare(Value, "") > 0 &&
				EkUDFList.FindFunction(Value) > -1)
				throw new Exception("User defined function with name " + Value + " already exists");
		}
		#endregion public void CheckExceptionExistingName(string Value)

		#region public bool Contains(EkUDF Value)
		public bool Contains(EkUDF Value)
		{
			return List.Contains(Value);
		}
		#endregion public bool Contains(EkUDF Value)

		#region [Browsable(false)] public EkUDF this[int Index] { get; set; }
		[Browsable(false)]
		public EkUDF this[int Index]
		{
			get
			{
				return GetEkUDF(Index);
			}
			set
			{
				SetEkUDF(Index, value);
			}
		}
		#endregion [Browsable(false)] public EkUDF this[int Index] { get; set; }

		#region public EkUDF get_Udf(Int32 Index)
		/// <summary>
		/// Same access as the indexer, by method name instead of index syntax.
		/// </summary>
		public EkUDF get_Udf(Int32 Index)
		{
			return GetEkUDF(Index);
		}
		#endregion public EkUDF get_Udf(Int32 Index)

		#region public void set_Udf(Int32 Index, [In] EkUDF Value)
		public void set_Udf(Int32 Index, [In] EkUDF Value)
		{
			SetEkUDF(Index, Value);

		}
		#endregion public void set_Udf(Int32 Index, [In] EkUDF Value)

		#region [Browsable(false)] public EkUDFList EkUDFList { get; }
		[Browsable(false)]
		public EkUDFList EkUDFList
		{
			get
			{
				return FEkUDFList;
			}
		}
		#endregion [Browsable(false)] public EkUDFList EkUDFList { get; }
	}
	#endregion class EkUDFCollection

}
