/*
 * Lets a property grid pick a font charset from a drop-down list instead of typing its byte value.
 * CharsetEditor fills an EkCharsetListBox with the names from BraviTo.EkFontCharsets, highlights
 * the entry whose Value equals the current property, and shows the list through the Windows Forms
 * editor service. The list box clears its Escape flag and closes the drop-down on a click or on
 * Enter. After the drop-down closes, EditValue takes the selected row only when that flag was
 * cleared.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using BraviTo;

namespace AldaTec
{
    public class CharsetEditor : UITypeEditor
    {
        public CharsetEditor()
        : base()
        {
            ;
        }

        /// <summary>
        /// DropDown makes the property grid show an arrow button that opens EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            IWindowsFormsEditorService wfes = (IWindowsFormsEditorService)(provider.GetService(typeof(IWindowsFormsEditorService)));

            // Without the editor service no list can be shown, so the value comes back unchanged.
            if (wfes != null)
            {
                EkCharsetListBox ctrlDropDown = new EkCharsetListBox();

                ctrlDropDown.Columns[0].Text = "Charset";
                ctrlDropDown.Columns[0].Width = 140;

                ListView.ListViewItemCollection items = ctrlDropDown.Items;

                int len = BraviTo.BraviTo.EkFontCharsets.Length;

                // Rows are added in array order, so row i always stands for EkFontCharsets[i],
                // which the lookup after the drop-down relies on.
                for (int i = 0; i < len; i++)
                {
                    items.Add(BraviTo.BraviTo.EkFontCharsets[i].Name);
                }

                byte val = 0;

                // Convert.ToByte turns a null value into 0 and throws OverflowException for
                // numbers above 255.
                val = Convert.ToByte(value);

                for (int i = 0; i < len; i++)
                {
                    if (val == BraviTo.BraviTo.EkFontCharsets[i].Value)
                    {
                        ctrlDropDown.Items[i].Selected = true;
                        ctrlDropDown.Items[i].Focused = true;
                    }
                }

                ctrlDropDown._wfes = wfes;

                // Blocks until the list box calls CloseDropDown or the user leaves the drop-down.
                wfes.DropDownControl(ctrlDropDown);

                int selected = ctrlDropDown.SelectedIndices.Count;
                int selected_index = -1;

                if (selected > 0)
                {
                    selected_index = ctrlDropDown.SelectedIndices[0];
                }

                // HoverSelection moves the selection as the mouse passes over rows, so a selection
                // alone is not a choice; only a click or Enter clears Escape.
                if (ctrlDropDown.Escape == true)
                {
                    selected_index = -1;
                }

                if (selected_index > -1)
                {
                    value = (byte)BraviTo.BraviTo.EkFontCharsets[selected_index].Value;
                }
            }

            return value;

        }
    }

    /// <summary>
    /// Kept out of the toolbox; the drop-down editors in this code build it themselves.
    /// </summary>
    [ToolboxItem(false)]
    public class EkCharsetListBox : ListView
    {
        /// <summary>
        /// Must be set before the drop-down opens, because both handlers call CloseDropDown on it.
        /// </summary>
        public IWindowsFormsEditorService _wfes;
        /// <summary>
        /// Starts true and is cleared only by a click or Enter; the editors then keep the old value
        /// while it stays true.
        /// </summary>
        public bool Escape;

        public EkCharsetListBox()
        {
            Escape = true;
            BorderStyle = BorderStyle.None;
            FullRowSelect = true;
            HideSelection = false;
            MultiSelect = false;
            HoverSelection = true;

            this.Width = 165;
            this.Height = 140;

            Columns.Add("Col1", (140), HorizontalAlignment.Left);

            // Details view is needed for the single column to be shown.
            View = View.Details;

            this.KeyPress += new KeyPressEventHandler(ListBox1_KeyPress);
            this.Click += new EventHandler(ListBox1_Click);
        }

        internal void ListBox1_Click(Object sender, EventArgs e)
        {
            Escape = false;
            _wfes.CloseDropDown();

        }

        internal void ListBox1_KeyPress(Object sender, KeyPressEventArgs e)
        {

            // Only Enter commits; every other key leaves the drop-down open and Escape unchanged.
            if (e.KeyChar != '\r')
            {
                return;
            }
            else
            {
                _wfes.CloseDropDown();
                Escape = false;
            }


        }

    }
}
