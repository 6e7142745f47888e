/*
 * Drives the design-time parts of the library on a Windows Forms DesignSurface: the functions
 * list's designer verb and editing form, and the Lang and Charset drop-down property editors. Host
 * supplies the two services these ask for. One is reference lookup over the surface's container.
 * The other is a drop-down service that picks a preset entry instead of showing any UI. All and
 * Press let the tests find controls inside the forms the designer opens and click their buttons by
 * text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AldaTec;
using BeldeDex;
using EkFuncListForm;
using Xunit;

namespace EkRtf.Tests
{
    public class DesignTests
    {
        // the host's services that the designer and the editors ask for
        class Host : IReferenceService, IWindowsFormsEditorService
        {
            /// <summary>
            /// Set after the surface has loaded, because GetReferences reads it.
            /// </summary>
            public IContainer Container;
            /// <summary>
            /// Text of the item DropDownControl selects. Null makes it cancel through Escape
            /// instead.
            /// </summary>
            public string Entry;

            public IComponent GetComponent(object reference) { return reference as IComponent; }
            public string GetName(object reference) { return null; }
            public object GetReference(string name) { return null; }
            public object[] GetReferences() { return GetReferences(typeof(object)); }
            /// <summary>
            /// Returns every component in the container that is an instance of the requested type.
            /// </summary>
            public object[] GetReferences(Type baseType) { return Container.Components.Cast<object>().Where(baseType.IsInstanceOfType).ToArray(); }

            // a person picks Entry in the drop-down
            public void DropDownControl(Control control)
            {
                // The list is created as a control before its items are walked. Selection and
                // Escape are set before returning, so the editor reads the result as soon as this
                // call comes back.
                EkCharsetListBox list = (EkCharsetListBox)control;
                list.CreateControl();
                foreach (ListViewItem i in list.Items)
                    i.Selected = i.Text == Entry;
                list.Escape = Entry == null;
            }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
        }

        static Control[] All(Control c)
        {
            // Depth-first: each child is followed by all its descendants, so controls nested in
            // panels are found too.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray();
        }

        static void Press(Form form, string button)
        {
            // Clicks the first button, at any depth, whose text matches exactly. First throws if
            // there is none.
            All(form).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        [Fact]
        public void FunctionsFormEditsTheListOnTheDesignSurface()
        {
            Host services = new Host();
            ServiceContainer parent = new ServiceContainer();
            // The reference service goes on the parent container, which the surface is given at
            // construction.
            parent.AddService(typeof(IReferenceService), services);
            DesignSurface surface = new DesignSurface(parent);
            surface.BeginLoad(typeof(Form));
            IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            services.Container = host.Container;
            EkUDFList list = (EkUDFList)host.CreateComponent(typeof(EkUDFList), "ekUDFList1");
            LanteVel.EkRtf report = new LanteVel.EkRtf(host.Container);
            report.UDFList = list;

            ((ComponentDesigner)host.GetDesigner(list)).Verbs[0].Invoke();
            FunctionsForm form = list.DesignerForm;
            Assert.Same(list, form.ParentComponent);
            ListBox names = All(form).OfType<ListBox>().Single();
            Press(form, "Add");
            Press(form, "Add");
            Assert.Equal(new[] { "Function1", "Function2" }, names.Items.Cast<string>());
            EkUDF first = list.Functions[0];
            // Functions added through the form are sited in the designer host's container.
            Assert.Same(host.Container, first.Site.Container);
            first.FunctionName = "Twice";
            // Renaming a function updates its entry in the list box.
            Assert.Equal("Twice", names.Items[0]);
            // After two Adds, the property grid shows the last function added.
            Assert.Same(list.Functions[1], All(form).OfType<PropertyGrid>().Single().SelectedObject);
            EkUDF second = list.Functions[1];
            // Delete removes the selected function, here the second one, and leaves it without a
            // site.
            Press(form, "Delete");
            Assert.Equal(1, list.Count);
            Assert.Null(second.Site);
            form.Close();
            Assert.Null(list.DesignerForm);

            // Destroying the list clears the report's UDFList reference and unsites the functions
            // still in it.
            host.DestroyComponent(list);
            Assert.Null(report.UDFList);
            Assert.Null(first.Site);
        }

        [Fact]
        public void LangAndCharsetEditorsSetThePickedValue()
        {
            Host services = new Host();
            ServiceContainer provider = new ServiceContainer();
            provider.AddService(typeof(IWindowsFormsEditorService), services);
            // The Lang editor is taken from the Lang property's attributes, the way a property
            // grid would get it.
            UITypeEditor lang = (UITypeEditor)TypeDescriptor.GetProperties(typeof(LanteVel.EkRtf))["Lang"].GetEditor(typeof(UITypeEditor));
            Assert.Equal(UITypeEditorEditStyle.DropDown, lang.GetEditStyle(null));
            services.Entry = "wdGerman";
            // Picking wdGerman returns 1031 as a ushort.
            Assert.Equal((ushort)1031, lang.EditValue(null, provider, (ushort)1033));
            services.Entry = null;
            // With Entry null, the drop-down cancels and the value passed in comes back unchanged.
            Assert.Equal((ushort)1033, lang.EditValue(null, provider, (ushort)1033));
            services.Entry = "RUSSIAN_CHARSET";
            // The Charset editor returns the picked entry's value as a byte.
            Assert.Equal((byte)204, new CharsetEditor().EditValue(null, provider, (byte)0));
        }
    }
}
