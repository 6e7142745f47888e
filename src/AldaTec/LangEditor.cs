/*
 * Lets a property grid pick a language ID from a drop-down list. It works like CharsetEditor but
 * over BraviTo.EkLanguageIDs with ushort values. It reuses EkCharsetListBox, renames its column to
 * "Lang", and highlights the entry matching the current value. It returns the chosen entry's Value
 * only when the list was closed by a click or Enter; otherwise the old value comes back.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using BraviTo;

namespace AldaTec
{
    public class LangEditor : UITypeEditor
    {
        public LangEditor()
       : base()
        {
            ;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            IWindowsFormsEditorService wfes = (IWindowsFormsEditorService)(provider.GetService(typeof(IWindowsFormsEditorService)));

            // Without the editor service the value is returned unchanged.
            if (wfes != null)
            {
                EkCharsetListBox ctrlDropDown = new EkCharsetListBox();

                ctrlDropDown.Columns[0].Text = "Lang";
                ctrlDropDown.Columns[0].Width = 140;

                ListView.ListViewItemCollection items = ctrlDropDown.Items;

                int len = BraviTo.BraviTo.EkLanguageIDs.Length;

                for (int i = 0; i < len; i++)
                {
                    items.Add(BraviTo.BraviTo.EkLanguageIDs[i].Name);
                }

                ushort val = 0;

                // Convert.ToUInt16 turns null into 0 and throws OverflowException for negative
                // numbers or numbers above 65535.
                val = Convert.ToUInt16(value);

                // Row i stands for EkLanguageIDs[i] because rows were added in array order; a
                // value with no match leaves nothing selected.
                for (int i = 0; i < len; i++)
                {
                    if (val == BraviTo.BraviTo.EkLanguageIDs[i].Value)
                    {
                        ctrlDropDown.Items[i].Selected = true;
                        ctrlDropDown.Items[i].Focused = true;
                    }
                }

                ctrlDropDown._wfes = wfes;

                wfes.DropDownControl(ctrlDropDown);

                int selected = ctrlDropDown.SelectedIndices.Count;
                int selected_index = -1;
            
                if (selected > 0)
                {
                    selected_index = ctrlDropDown.SelectedIndices[0];
                }
                
                // A drop-down closed without a click or Enter keeps Escape true, which discards
                // any selection made by hovering.
                if (ctrlDropDown.Escape == true)
                {
                    selected_index = -1;
                }

                if (selected_index > -1)
                {
                    value = (ushort)BraviTo.BraviTo.EkLanguageIDs[selected_index].Value;
                }
            }

            return value;

        }
    }
}
