// stubs/DevExpress: a plain stand-in for the DevExpress reporting engine and the printers. A
// report's layout renders its pages as text (RenderPages); ReportPrintTool.Print "prints" them as
// one file per page into the folder of the printer's name under appSetting PrinterFolder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IDisposable
    {
        public object DataSource { get; set; }
        public List<string> Pages { get; private set; } = new List<string>();

        /// <summary>Lays the report out on its data source: its pages.</summary>
        public void CreateDocument()
        {
            Pages = RenderPages().ToList();
        }

        /// <summary>The report's layout: the text of each page of its data.</summary>
        protected virtual IEnumerable<string> RenderPages()
        {
            yield break;
        }

        public void Dispose()
        {
        }
    }

    public class ReportPrintTool
    {
        readonly XtraReport _report;

        public ReportPrintTool(XtraReport report)
        {
            _report = report;
        }

        public void Print(string printerName)
        {
            string printer = Path.Combine(ConfigurationManager.AppSettings["PrinterFolder"], printerName);
            Directory.CreateDirectory(printer);
            string job = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
            for (int i = 0; i < _report.Pages.Count; i++)
                File.WriteAllText(Path.Combine(printer, string.Format("{0}-page{1}.txt", job, i + 1)), _report.Pages[i]);
        }
    }
}
