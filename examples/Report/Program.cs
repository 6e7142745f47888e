/*
 * Fills template.rtf with a three-row order table and two variables, writing to the first
 * argument's path or report.rtf.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;

// Builds a small order table, fills template.rtf with it and prints where the report went.
class Program
{
    static void Main(string[] args)
    {
        DataTable orders = new DataTable("Orders");
        orders.Columns.Add("Item", typeof(string));
        orders.Columns.Add("Qty", typeof(int));
        orders.Columns.Add("Price", typeof(double));
        orders.Rows.Add("Paper", 10, 2.5);
        orders.Rows.Add("Pens", 3, 1.2);
        orders.Rows.Add("Stapler", 1, 12.9);

        // The template is read from beside the executable, while a relative output path resolves
        // against the current directory.
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        LanteVel.EkRtf report = new LanteVel.EkRtf(new Container());
        report.InFile = Path.Combine(dir, "template.rtf");
        report.OutFile = Path.GetFullPath(args.Length > 0 ? args[0] : "report.rtf");
        // The table is registered under the name "O".
        report.ReportData.Add(orders, "O");
        report.CreateVar("Title", "Office supplies");
        report.CreateVar("Printed", DateTime.Today, true);
        report.Execute();
        Console.WriteLine("Report written to " + report.OutFile);
    }
}
