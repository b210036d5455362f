namespace CydeRex.Data.AppDb
{
    /// <summary>A row of report_queue: a report to print (ReportProc).</summary>
    public class ReportQueue
    {
        public int row_id { get; set; }
        public string report_type { get; set; }
        public string printer_name { get; set; }
        public int number_of_copies { get; set; }
        public string args { get; set; }
    }
}
