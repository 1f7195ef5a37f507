/*
 * Loads item link rows through a connection set by Open, then sends edited rows back. Open must
 * run first, since every later post or get passes its connection string. Calculate replaces the
 * loaded rows for the current store and mode. Commit sends rows that have an action and marks the
 * rows the server rejects as duplicates, which Validate then reports.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel;

using MELDADEX.APP.Core;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.DB;
using MELDADEX.Fashion.Common;
using MELDADEX.RMS.DB;
using MELDADEX.RMS.BO;

namespace MELDADEX.Fashion.BO
{
    public class boHQItemLinkWksh
        : boBaseWorksheet<borHQItemLink, dorHQItemLink, aoHQItemLinkWksh>
    {
        public readonly ContextHelper CH;
        internal readonly Dictionary<string, int> LookupIndex;
        internal readonly Dictionary<int, Object> ParentIndex;

        private bool _itemMode;

        public boHQItemLinkWksh(IBusinessContext ctx)
            : base(ctx)
        {
            CH = new ContextHelper(Context);
            // Lookup codes ignore case, so "abc" and "ABC" share one entry.
            LookupIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            ParentIndex = new Dictionary<int, object>();
        }

        public rrTable GetTable()
        {
            return tsItem.Build(Context);
        }

        string _connection;

        public void Open(string database)
        {
            string connection = null;
            if (!string.IsNullOrEmpty(database))
            {
                // The string needs at least four ';'-separated parts: data source, catalog, user
                // id and password. Further parts are ignored, and fewer leave connection null.
                var list = database.Split(';');

                if (list != null && list.Length > 3)
                {
                    SqlConnectionStringBuilder builder =
                        new SqlConnectionStringBuilder();

                    builder.DataSource = list[0];
                    builder.InitialCatalog = list[1];
                    builder.UserID = list[2];
                    builder.Password = list[3];
                    connection = builder.ConnectionString;
                }
            }

            if (connection == null)
                throw new Exception(ResFashionText.Text("ERR_HQLINK_INVALID"));

            if (!Helper.CheckConnection(connection, "HQConfiguration"))
                throw new Exception(ResFashionText.Text("ERR_HQLINK_ACCESS"));

            // The string is stored only after the check passes, so a failed Open keeps any earlier
            // connection.
            _connection = connection;
        }

        public void Calculate(bool itemMode, rrTableQuery query, BackgroundWorker worker)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            datHQItemLink data = new datHQItemLink();
            data.StoreID = CH.Core.Settings.Store.ID;
            data.ItemMode = itemMode;

            doaHQItemLink[] list = (doaHQItemLink[])
                base.BasePostAsync(
                    worker,
                    data,
                    query,
                    _connection
                    );

            // worker is read here, so it must not be null. On cancel, the rows loaded before stay
            // untouched.
            if (worker.CancellationPending)
                return;

            LookupIndex.Clear();
            ParentIndex.Clear();
            base.List.Clear();

            // The mode is kept for Commit and ItemMode.
            this._itemMode = itemMode;
            if (list != null)
            {
                foreach (var doa in list)
                {
                    borHQItemLink item = new borHQItemLink(this, doa);
                    base.LoadItem(item);
                }
            }
            base.Load();
        }

        public void Validate()
        {
            foreach (borHQItemLink item in List)
            {
                if (item.Duplicate)
                    throw new ValidationException(
                        ResFashionText.Text("MSG_DUPLENTRY")
                        );
            }
        }

        public int Commit(int parameter, BackgroundWorker worker)
        {
            // ... Pack:
            List<dorHQItemLink> list = new List<dorHQItemLink>();
            foreach (borHQItemLink rec in base.List)
            {
                if (rec.Action != HQItemLinkAction.None)
                    list.Add(_proxy.Pack(rec));
            }

            dorHQItemLink[] rejected = null;
            if (list.Count > 0)
            {
                datHQItemLink data = new datHQItemLink();
                data.StoreID = CH.Core.Settings.Store.ID;
                data.Function = 1;
                data.Parameter = parameter;
                data.ItemMode = this._itemMode;
                // Rows are sent in CompareByRank order.
                list.Sort(dorHQItemLink.CompareByRank);
                data.Item = list.ToArray();

                rejected = (dorHQItemLink[]) base.BasePostAsync(worker, data, null, _connection);
                if (worker.CancellationPending)
                    return -1; // cancel
            }

            // A null result, as when no row had an action, clears the worksheet and returns 0.
            // Otherwise each rejected row still present is marked duplicate and the count is
            // returned, so 2 rejections return 2 and Validate then throws.
            if (rejected == null)
            {
                LookupIndex.Clear();
                ParentIndex.Clear();
                base.List.Clear();
                return 0;
            }
            foreach (dorHQItemLink rec in rejected)
            {
                var row = base.Get(rec.ID);
                if (row != null)
                    row.MarkDuplicate();
            }

            return rejected.Length;
        }

        public bool ItemMode
        {
            get { return this._itemMode;  }
        }

        internal dorItemHQLink GetItemLinkByKey(string key, bool mode)
        {
            // Mode true with key "ABC" requests "0:ABC", and mode false requests "1:ABC".
            return (dorItemHQLink)base.BaseGet(
                string.Format("{0}:{1}", mode ? 0 : 1, key), _connection
                );
        }

        public bool IsDuplicateItemLookupCode(string param)
        {
            datHQItemLink data = new datHQItemLink();
            data.Function = 0;
            data.CheckUniqueItem = true;
            data.Item = new dorHQItemLink[] {
              new dorHQItemLink { ItemLookupCode=param }
            };

            // The post runs with no worker, and its result is negated, so a false result reports
            // the code as a duplicate.
            return !Convert.ToBoolean(base.BasePostAsync(null, data, new object(), _connection));
        }
    }
}
