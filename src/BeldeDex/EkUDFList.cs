/*
 * Component that owns one collection of user-defined functions and an optional link to the
 * designer form editing them. Both constructors build the collection with this list as its owner.
 * FindFunction supplies the name lookup that the collection and its items use for their uniqueness
 * checks.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace BeldeDex
{
	// class EkUDFList
	#region class EkUDFList
	[ToolboxBitmap(typeof(EkUDFList)), Designer(typeof(EkUDFListDesigner)), ToolboxItem(true)]
	public class EkUDFList : System.ComponentModel.Component
	{
		private System.ComponentModel.Container Components = null;
		internal EkUDFCollection FFunctions;
		/// <summary>
		/// Set by the designer verb when it opens the editor, and checked by EkUDF.SetName so a
		/// rename can update the form.
		/// </summary>
		internal EkFuncListForm.FunctionsForm FDesignerForm;
		/// <summary>
		/// Makes Destroy act only once.
		/// </summary>
		protected internal bool Disposed_;

		#region private void InitializeComponent()
		private void InitializeComponent()
		{
			Components = new System.ComponentModel.Container();
		}
		#endregion private void InitializeComponent()

		#region internal void CommonCreate()
		/// <summary>
		/// Every constructor must call this, because the collection's back-pointer to this list is
		/// what makes duplicate-name checks work.
		/// </summary>
		internal void CommonCreate()
		{
			FFunctions = new EkUDFCollection(this);
			FDesignerForm = null;
		}
		#endregion internal void CommonCreate()

		#region protected override void Dispose(bool Disposing)
		protected override void Dispose(bool Disposing)
		{
			if (Disposing == true && Components != null)
				Components.Dispose();
			base.Dispose(Disposing);
		}
		#endregion protected override void Dispose(bool Disposing)

		#region protected internal int GetCount()
		protected internal int GetCount()
		{
			return Functions.Count;
		}
		#endregion protected internal int GetCount()

		#region public virtual void Destroy()
		/// <summary>
		/// A second call returns at once; base.Dispose() reaches the Dispose(bool) override with
		/// true.
		/// </summary>
		public virtual void Destroy()
		{
			if (Disposed_)
				return;
			base.Dispose();
			Disposed_ = true;
		}
		#endregion public virtual void Destroy()

		#region public int FindFunction(string Name)
		/// <summary>
		/// Compares upper-cased, trimmed forms and returns the first matching index, or -1 if none.
		/// Items with null names are skipped. Example: " sum" matches an item named "Sum ".
		/// </summary>
		public int FindFunction(string Name)
		{
			Name = Name.ToUpper().Trim();
			int Result = -1;
			int i;
			string FCmp;
			i = 0;
			while (i != Functions.Count)
			{
				FCmp = Functions[i].FunctionName;
				if (FCmp != null && string.Compare(Name, FCmp.Trim().ToUpper()) == 0)
				{
					Result = i;
					break;
				}
				i++;
			}
			return Result;
		}
		#endregion public int FindFunction(string Name)

		#region public EkUDFList()
		public EkUDFList()
		{
			InitializeComponent();
			CommonCreate();
		}
		#endregion public EkUDFList()

		#region public EkUDFList(IContainer Container)
		/// <summary>
		/// Adding to the container first sites the component there.
		/// </summary>
		public EkUDFList(IContainer Container)
		{
			Container.Add(this);
			InitializeComponent();
			CommonCreate();
		}
		#endregion public EkUDFList(IContainer Container)

		#region [Browsable(false)] public Int32 Count { get; }
		[Browsable(false)]
		public Int32 Count
		{
			get
			{
				return GetCount();
			}
		}
		#endregion [Browsable(false)] public Int32 Count { get; }

		#region [Browsable(false)] public EkFuncListForm.FunctionsForm DesignerForm { get; set; }
		[Browsable(false)]
		public EkFuncListForm.FunctionsForm DesignerForm
		{
			get
			{
				return FDesignerForm;
			}
			set
			{
				FDesignerForm = value;
			}
		}
		#endregion [Browsable(false)] public EkFuncListForm.FunctionsForm DesignerForm { get; set; }

		#region [Browsable(false)] public EkUDFCollection Functions { get; set; }
		/// <summary>
		/// Content visibility makes the designer serialize the collection's items instead of
		/// assigning a new collection.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public EkUDFCollection Functions
		{
			get
			{
				return FFunctions;
			}
			set
			{
				FFunctions = value;
			}
		}
		#endregion [Browsable(false)] public EkUDFCollection Functions { get; set; }
	}
	#endregion class EkUDFList
}
