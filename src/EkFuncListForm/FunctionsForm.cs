/*
 * A design-time window that lists the EkUDF items of the EkUDFList set as ParentComponent and
 * shows the selected one in a PropertyGrid. Setting ParentComponent fills the list from Functions.
 * Add and Delete change the collection between OnComponentChanging and OnComponentChanged calls on
 * the owner designer's change service, and create or destroy the EkUDF through the designer host
 * when there is one. The list box and the collection are kept index for index, and selection,
 * renaming and deletion all depend on that. Window position and size are loaded from and saved to
 * application settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BeldeDex;
using EkRtf_ClassLibrary.Properties;

namespace EkFuncListForm
{
	// design-time editor of EkUDFList.Functions
	#region class FunctionsForm
	public class FunctionsForm : Form
	{
		internal Component FParentComponent;
		internal EkUDFListDesigner FOwnerDesigner;
		internal ListBox FList;
		internal PropertyGrid FProperties;
		internal Button FAdd;
		internal Button FDelete;

		#region public FunctionsForm()
		public FunctionsForm()
		{
			FList = new ListBox();
			FList.Dock = DockStyle.Left;
			FList.Width = 150;
			// With IntegralHeight off, the docked list fills its full height instead of snapping
			// to whole rows.
			FList.IntegralHeight = false;
			FList.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);

			FProperties = new PropertyGrid();
			FProperties.Dock = DockStyle.Fill;
			FProperties.ToolbarVisible = false;

			FAdd = new Button();
			FAdd.Text = "Add";
			FAdd.Click += new EventHandler(Add_Click);
			FDelete = new Button();
			FDelete.Text = "Delete";
			// Delete sits 4 pixels to the right of Add in the bottom panel.
			FDelete.Left = FAdd.Width + 4;
			FDelete.Click += new EventHandler(Delete_Click);

			Panel buttons = new Panel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = FAdd.Height + 4;
			buttons.Controls.Add(FAdd);
			buttons.Controls.Add(FDelete);

			// The Fill grid is added first so that, in WinForms docking order, the left list and
			// the bottom panel take their space before the grid fills the rest.
			Controls.Add(FProperties);
			Controls.Add(FList);
			Controls.Add(buttons);

			// Manual start position lets the saved Location take effect.
			StartPosition = FormStartPosition.Manual;
			Location = Settings.Default.WindowLocation;
			Size = Settings.Default.WindowSize;
			ShowInTaskbar = false;
		}
		#endregion public FunctionsForm()

		#region public Component ParentComponent { get; set; }
		public Component ParentComponent
		{
			get
			{
				return FParentComponent;
			}
			set
			{
				FParentComponent = value;
				// The list is refilled at once. The value is expected to be an EkUDFList, since
				// Functions reads it through an as-cast.
				FillList();
			}
		}
		#endregion public Component ParentComponent { get; set; }

		#region public EkUDFListDesigner OwnerDesigner { get; set; }
		public EkUDFListDesigner OwnerDesigner
		{
			get
			{
				return FOwnerDesigner;
			}
			set
			{
				FOwnerDesigner = value;
			}
		}
		#endregion public EkUDFListDesigner OwnerDesigner { get; set; }

		#region protected internal EkUDFCollection Functions { get; }
		protected internal EkUDFCollection Functions
		{
			get
			{
				return (FParentComponent as EkUDFList).Functions;
			}
		}
		#endregion protected internal EkUDFCollection Functions { get; }

		#region protected internal void FillList()
		protected internal void FillList()
		{
			FList.Items.Clear();
			// Only names go into the list, so list index i refers to Functions[i].
			for (int i = 0; i < Functions.Count; i++)
				FList.Items.Add(Functions[i].FunctionName);
			// Selecting index 0 loads the grid through List_SelectedIndexChanged. With no items
			// the grid is cleared here instead.
			if (FList.Items.Count > 0)
				FList.SelectedIndex = 0;
			else
				FProperties.SelectedObject = null;
		}
		#endregion protected internal void FillList()

		#region public void SelectedChanged(int index)
		// the function at index was renamed
		public void SelectedChanged(int index)
		{
			// Setting the item again refreshes the shown name after a rename. An index out of
			// range is ignored.
			if (index > -1 && index < FList.Items.Count)
				FList.Items[index] = Functions[index].FunctionName;
		}
		#endregion public void SelectedChanged(int index)

		#region protected internal void ChangeFunctions(bool done)
		// tells the designer that EkUDFList.Functions changes
		protected internal void ChangeFunctions(bool done)
		{
			// Without a designer or its change service, changes to the collection are not
			// reported.
			if (FOwnerDesigner == null || FOwnerDesigner.changeService == null)
				return;
			// false sends OnComponentChanging before the edit, and true sends OnComponentChanged
			// after it with null old and new values. This lets the design surface see that the
			// Functions property changed.
			PropertyDescriptor pd = TypeDescriptor.GetProperties(FParentComponent)["Functions"];
			if (done)
				FOwnerDesigner.changeService.OnComponentChanged(FParentComponent, pd, null, null);
			else
				FOwnerDesigner.changeService.OnComponentChanging(FParentComponent, pd);
		}
		#endregion protected internal void ChangeFunctions(bool done)

		#region internal void Add_Click(object sender, EventArgs e)
		internal void Add_Click(object sender, EventArgs e)
		{
			// Picks the lowest free name of the form FunctionN. With Function1 and Function2
			// present, n stops at 3.
			int n = 1;
			while ((FParentComponent as EkUDFList).FindFunction("Function" + n.ToString()) > -1)
				n++;
			EkUDF udf;
			// A host-created component is added to the designer's container; without a host a
			// plain EkUDF is made.
			if (FOwnerDesigner != null && FOwnerDesigner.host != null)
				udf = (EkUDF)FOwnerDesigner.host.CreateComponent(typeof(EkUDF));
			else
				udf = new EkUDF();
			udf.FunctionName = "Function" + n.ToString();
			ChangeFunctions(false);
			Functions.Add(udf);
			ChangeFunctions(true);
			FList.Items.Add(udf.FunctionName);
			// Selecting the new last item fires SelectedIndexChanged, which shows it in the grid.
			FList.SelectedIndex = FList.Items.Count - 1;
		}
		#endregion internal void Add_Click(object sender, EventArgs e)

		#region internal void Delete_Click(object sender, EventArgs e)
		internal void Delete_Click(object sender, EventArgs e)
		{
			int i = FList.SelectedIndex;
			if (i < 0)
				return;
			// The function is taken by its list index, which works because the list and the
			// collection share indexes.
			EkUDF udf = Functions[i];
			ChangeFunctions(false);
			Functions.Remove(udf);
			ChangeFunctions(true);
			// The component is destroyed only after the removal has been reported, through the
			// host when there is one.
			if (FOwnerDesigner != null && FOwnerDesigner.host != null)
				FOwnerDesigner.host.DestroyComponent(udf);
			else
				udf.Dispose();
			FList.Items.RemoveAt(i);
			// The item now at the removed index is selected, or the new last one. Deleting index 2
			// of 3 selects index 1.
			if (FList.Items.Count > 0)
				FList.SelectedIndex = Math.Min(i, FList.Items.Count - 1);
			else
				FProperties.SelectedObject = null;
		}
		#endregion internal void Delete_Click(object sender, EventArgs e)

		#region internal void List_SelectedIndexChanged(object sender, EventArgs e)
		internal void List_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The grid and the Delete button both follow the selection, and with no selection the
			// grid is cleared.
			FProperties.SelectedObject = (FList.SelectedIndex > -1) ? Functions[FList.SelectedIndex] : null;
			FDelete.Enabled = FList.SelectedIndex > -1;
		}
		#endregion internal void List_SelectedIndexChanged(object sender, EventArgs e)

		#region protected override void OnFormClosed(FormClosedEventArgs e)
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Location and Size are saved on every close, and the component's DesignerForm
			// reference is then cleared.
			Settings.Default.WindowLocation = Location;
			Settings.Default.WindowSize = Size;
			Settings.Default.Save();
			if (FParentComponent != null)
				(FParentComponent as EkUDFList).DesignerForm = null;
			base.OnFormClosed(e);
		}
		#endregion protected override void OnFormClosed(FormClosedEventArgs e)
	}
	#endregion class FunctionsForm
}
