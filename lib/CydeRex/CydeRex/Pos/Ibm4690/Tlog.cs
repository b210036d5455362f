using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CydeRex.Pos.Ibm4690
{
    /// <summary>
    /// Reads a transaction log of the IBM 4690 Supermarket Application, the controller's live one
    /// (EAMTRANx.DAT) or a closed one (SSSSJJJX.TLG: store, day of the year), and sums up its
    /// sales.
    ///
    /// The layout it reads, the log's strings with their fields as text:
    ///   One transaction per record; a record ends with CR LF (or LF). A last record without its
    ///   end is a transaction still being written and is left out.
    ///   A record is a sequence of strings, each ended by ';'. The fields of a string are
    ///   separated by ':' and the first one is the string type. Amounts are in cents, quantities
    ///   in thousandths (1000 is one item; a weight is in thousandths of a pound).
    ///   00 transaction header  00:terminal:transaction:yyMMddHHmm:operator:type[:offline]
    ///      type 0 sale, 1 cancelled, 2 training, 3 non-sale; offline 1: entered while the
    ///      terminal was offline
    ///   01 item entry          01:item code:extended price:quantity:POS department:kind[:void]
    ///      kind is the item's product type: 0 normal, 1 deposit, 3 deposit return, 4 misc,
    ///      5 misc return, 7 store coupon; void 1: the entry takes back an earlier one
    ///   03 department key      03:POS department:extended price:quantity[:void]
    ///   05 tender              05:tender type:amount
    ///   11 item not on file    11:item code:HHmm
    ///   Any other string type is warned about unless SuppressWarningStringTypes holds it.
    ///
    /// The rules: only sale transactions count, less those Process is told to ignore
    /// ("terminal:transaction"). An item's subdepartment is the one ItemSubdeptHashtable gives
    /// its code (zero-padded to 13), else its POS department; a department-key sale is booked to
    /// the department's PLU (SubdepartmentPluMap). Deposits, deposit returns, misc, misc returns and
    /// store coupons count only when their Include...InSales is set. A sale without item entries
    /// is booked as one StandaloneTransactionUpc in StandaloneTransactionDepartment at the total
    /// of its tenders. A sale is one customer of the store and of each subdepartment, department
    /// and major grouping it sold in.
    /// </summary>
    public class Tlog
    {
        readonly string _path;
        readonly short _storeNumber;
        byte[] _data;
        readonly List<List<string[]>> _transactions = new List<List<string[]>>();

        /// <summary>A closed log; its store is the number its name starts with.</summary>
        public Tlog(string fullPath) : this(fullPath, StoreFromName(fullPath))
        {
        }

        public Tlog(string fullPath, int storeNumber)
        {
            _path = fullPath;
            _storeNumber = (short)storeNumber;
            SuppressWarningStringTypes = new List<string>();
            WarningMessages = new List<string>();
            SubdepartmentPluMap = new Dictionary<int, string>();
        }

        static int StoreFromName(string path)
        {
            string name = Path.GetFileName(path);
            int store;
            return name.Length >= 4 && int.TryParse(name.Substring(0, 4), out store) ? store : 0;
        }

        // lookups the caller gives
        public Hashtable SubdeptDeptHashtable { get; set; }
        public Hashtable ItemSubdeptHashtable { get; set; }
        public Hashtable GroupingHashtable { get; set; }
        public Hashtable SubdepartmentDescriptions { get; set; }
        public Hashtable DepartmentDescriptions { get; set; }
        public Dictionary<int, string> SubdepartmentPluMap { get; set; }
        public string StandaloneTransactionUpc { get; set; }
        public short StandaloneTransactionDepartment { get; set; }
        public bool IncludeDepositInSales { get; set; }
        public bool IncludeDepositReturnInSales { get; set; }
        public bool IncludeMiscInSales { get; set; }
        public bool IncludeMiscReturnInSales { get; set; }
        public bool IncludeStoreCouponInSales { get; set; }
        public List<string> SuppressWarningStringTypes { get; private set; }

        // what Process sums up
        /// <summary>item code → TlogItemSummary</summary>
        public Hashtable Items { get; private set; }
        /// <summary>"dateKey.timeKey.department" → DepartmentTimeSummary</summary>
        public Hashtable DepartmentTimePeriodSummaries { get; private set; }
        /// <summary>"itemCode.posDepartment" → number of sales (int)</summary>
        public Hashtable ItemDepartmentCounts { get; private set; }
        public Hashtable SubDepartmentItemCounts { get; private set; }
        public Hashtable SubDepartmentCustomerCounts { get; private set; }
        public Hashtable DepartmentItemCounts { get; private set; }
        public Hashtable DepartmentCustomerCounts { get; private set; }
        public Hashtable GroupItemCounts { get; private set; }
        public Hashtable GroupCustomerCounts { get; private set; }
        public Hashtable SubdepartmentSummary { get; private set; }
        public Hashtable DepartmentSummary { get; private set; }
        public Hashtable MajorGroupingSummary { get; private set; }
        public GroupSummary StoreSummary { get; private set; }
        public int TotalStoreCustomerCount { get; private set; }
        public int TotalStoreItemCount { get; private set; }
        public List<NotOnFileException> NotOnFiles { get; private set; }
        /// <summary>ItemEntryString of the sales entered while their terminal was offline</summary>
        public ArrayList OfflineTransactions { get; private set; }
        public List<string> WarningMessages { get; private set; }

        public void Load()
        {
            _data = File.ReadAllBytes(_path);
        }

        /// <summary>Splits the log into transactions and their strings.</summary>
        public void Parse()
        {
            _transactions.Clear();
            string text = Encoding.ASCII.GetString(_data);
            string[] records = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < records.Length; i++)
            {
                if (records[i].Trim().Length == 0) continue;
                if (i == records.Length - 1)
                {
                    Warn("incomplete last transaction left out: " + records[i]);
                    continue;
                }
                _transactions.Add(records[i].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim().Split(':')).Where(f => f[0].Length > 0).ToList());
            }
        }

        void Warn(string message)
        {
            WarningMessages.Add(message);
        }

        static int Int(string[] fields, int i)
        {
            return i < fields.Length && fields[i].Trim().Length > 0 ? int.Parse(fields[i], CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>Sums up the sales; ignore names transactions ("terminal:transaction") to leave out, or is null.</summary>
        public void Process(List<string> ignore)
        {
            Items = new Hashtable();
            DepartmentTimePeriodSummaries = new Hashtable();
            ItemDepartmentCounts = new Hashtable();
            SubDepartmentItemCounts = new Hashtable();
            SubDepartmentCustomerCounts = new Hashtable();
            DepartmentItemCounts = new Hashtable();
            DepartmentCustomerCounts = new Hashtable();
            GroupItemCounts = new Hashtable();
            GroupCustomerCounts = new Hashtable();
            SubdepartmentSummary = new Hashtable();
            DepartmentSummary = new Hashtable();
            MajorGroupingSummary = new Hashtable();
            StoreSummary = null;
            TotalStoreCustomerCount = 0;
            NotOnFiles = new List<NotOnFileException>();
            OfflineTransactions = new ArrayList();
            double storeItems = 0;
            var ignored = new HashSet<string>((ignore ?? new List<string>()).Select(s => string.Join(":", s.Split(':').Select(p => p.Trim()))));
            var suppressed = new HashSet<string>(SuppressWarningStringTypes.Select(s => s.Trim()));

            foreach (var strings in _transactions)
            {
                var h = strings.FirstOrDefault(s => s[0] == "00");
                if (h == null)
                {
                    Warn("transaction without a header: " + string.Join(";", strings.Select(s => string.Join(":", s))));
                    continue;
                }
                var header = new TransactionHeaderString
                {
                    Terminal = Int(h, 1),
                    TransNum = Int(h, 2),
                    TransDateTime = DateTime.ParseExact(h[3], "yyMMddHHmm", CultureInfo.InvariantCulture),
                    Opr = Int(h, 4),
                    TransType = Int(h, 5),
                    Offline = Int(h, 6) == 1,
                };
                if (header.TransType != 0) continue;
                if (ignored.Contains(header.Terminal + ":" + header.TransNum))
                {
                    Warn(string.Format("transaction {0}:{1} ignored", header.Terminal, header.TransNum));
                    continue;
                }

                var entries = new List<ItemEntryString>();
                decimal tendered = 0;
                foreach (var s in strings)
                {
                    switch (s[0])
                    {
                        case "00":
                            break;
                        case "01":
                            entries.Add(new ItemEntryString
                            {
                                Parent = header,
                                ItemCode = ItemCode(s[1]),
                                ExtendedPrice = Int(s, 2) / 100m,
                                Quantity = Int(s, 3) / 1000m,
                                PosDepartment = (short)Int(s, 4),
                                Kind = Int(s, 5),
                                Void = Int(s, 6) == 1,
                            });
                            break;
                        case "03":
                        {
                            short dept = (short)Int(s, 1);
                            string plu;
                            if (!SubdepartmentPluMap.TryGetValue(dept, out plu) || plu == "")
                            {
                                Warn(string.Format("no PLU for department key {0} in transaction {1}:{2}", dept, header.Terminal, header.TransNum));
                                break;
                            }
                            entries.Add(new ItemEntryString
                            {
                                Parent = header,
                                ItemCode = ItemCode(plu),
                                ExtendedPrice = Int(s, 2) / 100m,
                                Quantity = Int(s, 3) / 1000m,
                                PosDepartment = dept,
                                Void = Int(s, 4) == 1,
                            });
                            break;
                        }
                        case "05":
                            tendered += Int(s, 2) / 100m;
                            break;
                        case "11":
                            NotOnFiles.Add(new NotOnFileException
                            {
                                Terminal = header.Terminal,
                                Operator = header.Opr,
                                ItemCode = s[1],
                                ExceptionTimestamp = header.TransDateTime.Date + TimeSpan.ParseExact(s[2], "hhmm", CultureInfo.InvariantCulture),
                            });
                            break;
                        default:
                            if (!suppressed.Contains(s[0]))
                                Warn(string.Format("string type {0} not handled in transaction {1}:{2}", s[0], header.Terminal, header.TransNum));
                            break;
                    }
                }
                if (entries.Count == 0 && tendered != 0)
                    entries.Add(new ItemEntryString
                    {
                        Parent = header,
                        ItemCode = ItemCode(StandaloneTransactionUpc),
                        ExtendedPrice = tendered,
                        Quantity = 1,
                        PosDepartment = StandaloneTransactionDepartment,
                    });

                var subdepts = new HashSet<short>();
                var depts = new HashSet<short>();
                var groups = new HashSet<string>();
                foreach (var e in entries)
                {
                    if (!InSales(e.Kind)) continue;
                    decimal sign = e.Void ? -1 : 1;
                    decimal dollars = sign * e.ExtendedPrice, quantity = sign * e.Quantity;
                    short subdept = Subdepartment(e);
                    short dept = Department(subdept);
                    string group = GroupingHashtable != null && GroupingHashtable.ContainsKey(dept) ? ((string)GroupingHashtable[dept]).Trim() : "";

                    var item = (TlogItemSummary)Items[e.ItemCode];
                    if (item == null) Items[e.ItemCode] = item = new TlogItemSummary { ItemCode = e.ItemCode, TransDate = header.TransDateTime };
                    item.SalesDollars += dollars;
                    item.SalesQuantity += quantity;
                    if (header.TransDateTime > item.TransDate) item.TransDate = header.TransDateTime;

                    string itemDept = e.ItemCode + "." + e.PosDepartment;
                    ItemDepartmentCounts[itemDept] = (ItemDepartmentCounts[itemDept] == null ? 0 : (int)ItemDepartmentCounts[itemDept]) + (e.Void ? -1 : 1);

                    Add(SubDepartmentItemCounts, subdept, (double)quantity);
                    Add(DepartmentItemCounts, dept, (double)quantity);
                    if (group != "") Add(GroupItemCounts, group, (double)quantity);
                    storeItems += (double)quantity;

                    int dateKey = int.Parse(header.TransDateTime.ToString("yyyyMMdd"));
                    int timeKey = header.TransDateTime.Hour * 100;
                    string period = dateKey + "." + timeKey + "." + dept;
                    var summary = (DepartmentTimeSummary)DepartmentTimePeriodSummaries[period];
                    if (summary == null)
                        DepartmentTimePeriodSummaries[period] = summary = new DepartmentTimeSummary { DateKey = dateKey, TimeKey = timeKey, Department = dept, StoreNumber = _storeNumber };
                    summary.SalesDollars += dollars;

                    Summary(SubdepartmentSummary, "S", subdept.ToString(), Description(SubdepartmentDescriptions, subdept), dept.ToString(), subdept, dollars, quantity);
                    Summary(DepartmentSummary, "D", dept.ToString(), Description(DepartmentDescriptions, dept), group, dept, dollars, quantity);
                    if (group != "") Summary(MajorGroupingSummary, "G", group, group, _storeNumber.ToString(), 0, dollars, quantity);
                    if (StoreSummary == null)
                        StoreSummary = new GroupSummary { RecordType = "T", RecordKey = _storeNumber.ToString(), RecordDescription = "Store " + _storeNumber, ParentRecordKey = "", SortKey = 0 };
                    StoreSummary.SalesDollarAmount += dollars;
                    StoreSummary.ItemCount += quantity;

                    if (!e.Void)
                    {
                        subdepts.Add(subdept);
                        depts.Add(dept);
                        if (group != "") groups.Add(group);
                    }
                    if (header.Offline) OfflineTransactions.Add(e);
                }

                // one customer for the store and for each level the sale touched
                if (subdepts.Count == 0) continue;
                TotalStoreCustomerCount++;
                StoreSummary.CustomerCount++;
                foreach (var s in subdepts) { Add(SubDepartmentCustomerCounts, s, 1); ((GroupSummary)SubdepartmentSummary[s.ToString()]).CustomerCount++; }
                foreach (var d in depts) { Add(DepartmentCustomerCounts, d, 1); ((GroupSummary)DepartmentSummary[d.ToString()]).CustomerCount++; }
                foreach (var g in groups) { Add(GroupCustomerCounts, g, 1); ((GroupSummary)MajorGroupingSummary[g]).CustomerCount++; }
            }
            TotalStoreItemCount = (int)Math.Round(storeItems);
        }

        static string ItemCode(string code)
        {
            string trimmed = (code ?? "").Trim().TrimStart('0');
            return trimmed.Length == 0 ? "0" : trimmed;
        }

        bool InSales(int kind)
        {
            switch (kind)
            {
                case 1: return IncludeDepositInSales;
                case 3: return IncludeDepositReturnInSales;
                case 4: return IncludeMiscInSales;
                case 5: return IncludeMiscReturnInSales;
                case 7: return IncludeStoreCouponInSales;
                default: return true;
            }
        }

        short Subdepartment(ItemEntryString e)
        {
            string upc = e.ItemCode.PadLeft(13, '0');
            if (ItemSubdeptHashtable != null && ItemSubdeptHashtable.ContainsKey(upc))
                return (short)ItemSubdeptHashtable[upc];
            return e.PosDepartment;
        }

        short Department(short subdept)
        {
            if (SubdeptDeptHashtable != null && SubdeptDeptHashtable.ContainsKey(subdept))
                return (short)SubdeptDeptHashtable[subdept];
            Warn(string.Format("no department for subdepartment {0}", subdept));
            return 0;
        }

        static string Description(Hashtable descriptions, short key)
        {
            return descriptions != null && descriptions.ContainsKey(key) ? ((string)descriptions[key]).Trim() : "";
        }

        static void Add(Hashtable counts, object key, double value)
        {
            counts[key] = (counts[key] == null ? 0 : (double)counts[key]) + value;
        }

        static void Add(Hashtable counts, object key, int value)
        {
            counts[key] = (counts[key] == null ? 0 : (int)counts[key]) + value;
        }

        static void Summary(Hashtable summaries, string type, string key, string description, string parent, int sortKey, decimal dollars, decimal items)
        {
            var s = (GroupSummary)summaries[key];
            if (s == null)
                summaries[key] = s = new GroupSummary { RecordType = type, RecordKey = key, RecordDescription = description, ParentRecordKey = parent, SortKey = sortKey };
            s.SalesDollarAmount += dollars;
            s.ItemCount += items;
        }
    }
}
