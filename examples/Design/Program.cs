/*
 * Drives a design-time session entirely from code and reports each expectation through Check,
 * which counts failures that Main returns as the exit code. Main starts Run from the window's
 * Shown event, so a message loop is running for the designer's forms and the grid's drop-downs.
 * Run builds a DesignSurface with a reference service, creates the list and the report on the
 * host's container, and opens the list's form through its designer's first verb. It then adds,
 * renames and deletes functions, picks values from grid drop-downs through Pick, and finally
 * destroys the list. Find and Buttons walk the control tree recursively.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using AldaTec;
using BeldeDex;
using EkFuncListForm;

// The Windows Forms designer's part, and no more: a design surface holding an EkUDFList and an EkRtf,
// the list's "Functions ..." verb, and a PropertyGrid whose drop-down editors are used as a person would.
class Program
{
    // a byte property of the host's own, to show the library's CharsetEditor
    class Options
    {
        [Editor(typeof(CharsetEditor), typeof(UITypeEditor))]
        public byte Charset { get; set; }
    }

    // the host's reference service, which EkUDFListDesigner asks for the reports that use its list
    class References : IReferenceService
    {
        /// <summary>
        /// Must be set before any lookup; Run assigns it after BeginLoad, because the service is
        /// registered before the host exists.
        /// </summary>
        public IContainer Container;

        public IComponent GetComponent(object reference) { return reference as IComponent; }

        public string GetName(object reference) { IComponent c = reference as IComponent; return (c != null && c.Site != null) ? c.Site.Name : null; }

        public object GetReference(string name) { return Container.Components[name]; }

        public object[] GetReferences() { return GetReferences(typeof(object)); }

        /// <summary>
        /// typeof(object) matches every component; an empty container gives an empty array.
        /// </summary>
        public object[] GetReferences(Type baseType)
        {
            ArrayList found = new ArrayList();
            foreach (IComponent c in Container.Components)
                if (baseType.IsInstanceOfType(c))
                    found.Add(c);
            return found.ToArray();
        }
    }

    /// <summary>
    /// Zero at the end means every check passed.
    /// </summary>
    static int failures;

    static void Check(bool ok, string what)
    {
        Console.WriteLine((ok ? "ok      " : "FAILED  ") + what);
        if (!ok)
            failures++;
    }

    /// <summary>
    /// Depth-first, testing the control itself before its children in order; returns the first
    /// match or null, and with text null any control of type T matches.
    /// </summary>
    static T Find<T>(Control c, string text = null) where T : Control
    {
        if (c is T && (text == null || c.Text == text))
            return (T)c;
        foreach (Control child in c.Controls)
        {
            T found = Find<T>(child, text);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Unlike Find, this collects every Button at any depth below c, leaving out c itself.
    /// </summary>
    static ArrayList Buttons(Control c)
    {
        ArrayList found = new ArrayList();
        foreach (Control child in c.Controls)
        {
            if (child is Button)
                found.Add(child);
            found.AddRange(Buttons(child));
        }
        return found;
    }

    static void Click(Control c)
    {
        // OnClick is protected, so reflection raises Click on controls that have no public
        // PerformClick, such as the charset list.
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
    }

    // opens the property's drop-down in the grid and clicks the entry with the given text
    static object Pick(PropertyGrid grid, string property, string entry)
    {
        // The item search climbs to the root, then scans the properties inside each category; the
        // last matching label wins, and with no match item stays the root.
        grid.Refresh();
        GridItem item = grid.SelectedGridItem;
        while (item.Parent != null)
            item = item.Parent;
        foreach (GridItem category in item.GridItems)
            foreach (GridItem g in category.GridItems)
                if (g.Label == property)
                    item = g;
        grid.SelectedGridItem = item;
        // Lets the grid process the new selection before its buttons are searched.
        Application.DoEvents();
        // PerformClick below blocks while the drop-down is open, so this timer's Tick runs during
        // it, polling open forms every 200 ms until one holds the list; only the item whose text
        // equals entry is selected before the list is clicked.
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                EkCharsetListBox list = Find<EkCharsetListBox>(f);
                if (list == null)
                    continue;
                timer.Stop();
                foreach (ListViewItem i in list.Items)
                    i.Selected = i.Text == entry;
                Click(list);
                return;
            }
        };
        timer.Start();
        // the grid's drop-down button, clicked
        foreach (Button b in Buttons(grid))
            if (b.Visible)
                b.PerformClick();
        timer.Dispose();
        // The value is read back through the property descriptor, so the caller checks what the
        // editor actually stored.
        return item.PropertyDescriptor.GetValue(grid.SelectedObject);
    }

    [STAThread]
    static int Main()
    {
        Form window = new Form();
        window.Text = "EkRtf design example";
        // Running inside Shown puts Run within Application.Run's message loop; closing the window
        // afterwards ends that loop so Main can print the summary.
        window.Shown += delegate
        {
            Run(window);
            window.Close();
        };
        Application.Run(window);
        Console.WriteLine(failures == 0 ? "all checks passed" : failures + " checks failed");
        return failures;
    }

    static void Run(Form window)
    {
        // The surface is built on this container, so the designer can obtain IReferenceService
        // from it.
        ServiceContainer services = new ServiceContainer();
        References references = new References();
        services.AddService(typeof(IReferenceService), references);
        DesignSurface surface = new DesignSurface(services);
        // Loads a Form as the root component; the host and its container exist only after this
        // call.
        surface.BeginLoad(typeof(Form));
        IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
        references.Container = host.Container;
        EkUDFList functions = (EkUDFList)host.CreateComponent(typeof(EkUDFList), "ekUDFList1");
        // EkRtf is made as the Windows Forms designer's code makes it, on the host's container
        LanteVel.EkRtf report = new LanteVel.EkRtf(host.Container);
        report.Site.Name = "ekRtf1";
        report.UDFList = functions;
        Check(report.Site.DesignMode && functions.Site.DesignMode, "EkUDFList and EkRtf are sited on the design surface");

        EkUDFListDesigner designer = (EkUDFListDesigner)host.GetDesigner(functions);
        designer.Verbs[0].Invoke();
        FunctionsForm form = functions.DesignerForm;
        Check(form != null && form.Visible && form.ParentComponent == functions, "\"Functions ...\" opens the FunctionsForm");

        // Two clicks should leave two functions, whose generated names the next check prints.
        Button add = Find<Button>(form, "Add");
        add.PerformClick();
        add.PerformClick();
        ListBox names = Find<ListBox>(form);
        Check(functions.Count == 2 && functions.Functions[0].Site.Container == host.Container && functions.Functions[1].Site.Container == host.Container,
            "Add creates sited EkUDF components in the list: " + functions.Functions[0].FunctionName + ", " + functions.Functions[1].FunctionName);

        PropertyGrid properties = Find<PropertyGrid>(form);
        EkUDF first = functions.Functions[0];
        Check(properties.SelectedObject == functions.Functions[1], "the new function is selected in the form's grid");
        first.FunctionName = "Twice";
        Check((string)names.Items[0] == "Twice", "renaming a function shows the new name in the form's list");

        // Selecting index 1 makes Delete act on the second function, which is captured first so
        // its Site can be checked afterwards.
        names.SelectedIndex = 1;
        EkUDF second = functions.Functions[1];
        Find<Button>(form, "Delete").PerformClick();
        Check(functions.Count == 1 && second.Site == null && names.Items.Count == 1, "Delete removes and destroys the function");

        form.Close();
        Check(functions.DesignerForm == null, "closing the form resets DesignerForm");

        // Docked into the shown window so the grid's rows and drop-down button are created.
        PropertyGrid grid = new PropertyGrid();
        grid.Dock = DockStyle.Fill;
        window.Controls.Add(grid);
        grid.SelectedObject = report;
        // Convert accepts the boxed value whatever numeric type the property has.
        Check(Convert.ToUInt16(Pick(grid, "Lang", "wdGerman")) == 1031, "the Lang drop-down (LangEditor) sets the language: " + report.Lang);
        Options options = new Options();
        grid.SelectedObject = options;
        Check(Convert.ToByte(Pick(grid, "Charset", "RUSSIAN_CHARSET")) == 204, "the Charset drop-down (CharsetEditor) sets the charset: " + options.Charset);

        // Destroyed last, so the check covers both the report's reference and the remaining
        // function held in first.
        host.DestroyComponent(functions);
        Check(report.UDFList == null && first.Site == null, "removing the EkUDFList clears EkRtf.UDFList and destroys its functions");
    }
}
