using System;

namespace CydeRex.Data.AppDb
{
    public enum AuditType { DataFix }

    /// <summary>A row of Audit: a change or a finding, who made it and where.</summary>
    public class Audit
    {
        public DateTime AuditTime { get; set; }
        public AuditType AuditType { get; set; }
        public string AuditAction { get; set; }
        public string Key1 { get; set; }
        public string RowDescr { get; set; }
        public string AppUser { get; set; }
        public string ColName { get; set; }
        public string NewVal { get; set; }
        public string OldVal { get; set; }
        public string HostName { get; set; }
        public string ApplicationName { get; set; }
        public int StoreId { get; set; }
    }
}
