// Stand-in for the framework's business-object layer (MELDADEX.APP.BO): the context, module registration,
// action objects and the business-object bases, all working in process (a bo calls its ao directly).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;

namespace MELDADEX.APP.BO
{
    public enum ContextTypeEnum { Client, Service }

    public class ContextDescriptor
    {
        public ContextDescriptor(ContextTypeEnum type) { Type = type; }

        public ContextTypeEnum Type { get; private set; }
    }

    public interface IBusinessContext
    {
        ContextDescriptor Descriptor { get; }
        IList<ModuleDescriptor> Modules { get; }
    }

    public interface ISessionContext : IBusinessContext
    {
    }

    /// <summary>Objects that the host keeps for the session, one per type.</summary>
    public class ContextStorage
    {
        private readonly Dictionary<Type, object> _items = new Dictionary<Type, object>();

        public T Read<T>() where T : class
        {
            object value;
            _items.TryGetValue(typeof(T), out value);
            return (T)value;
        }

        public void Write<T>(T value) where T : class { _items[typeof(T)] = value; }
    }

    public class BusinessContext : ISessionContext, IDatabaseContext
    {
        public BusinessContext(ContextTypeEnum type, SqlDatabase database)
        {
            Descriptor = new ContextDescriptor(type);
            Database = database;
            Modules = new List<ModuleDescriptor>();
            Storage = new ContextStorage();
        }

        public ContextDescriptor Descriptor { get; private set; }
        public IList<ModuleDescriptor> Modules { get; private set; }
        public ContextStorage Storage { get; private set; }
        public SqlDatabase Database { get; private set; }
    }

    public interface IContextBuilder
    {
        void Build(IBusinessContext ctx);
    }

    public abstract class ContextBuilderBase
    {
        protected void RegisterModule(IBusinessContext ctx, ModuleDescriptor descriptor)
        {
            ctx.Modules.Add(descriptor);
        }
    }

    public abstract class bcoBase
    {
        protected bcoBase(IBusinessContext ctx)
        {
            if (ctx == null) throw new ArgumentNullException("ctx");
            Context = ctx;
        }

        public IBusinessContext Context { get; private set; }
    }

    /// <summary>A business object that reaches its action object, created with the context on first use.</summary>
    public abstract class boBase<TAo> : bcoBase where TAo : aoBase
    {
        private TAo _ao;

        protected boBase(IBusinessContext ctx) : base(ctx) { }

        internal TAo Action
        {
            get { return _ao ?? (_ao = (TAo)Activator.CreateInstance(typeof(TAo), (ISessionContext)Context)); }
        }
    }

    public interface IActionWorker
    {
        bool CancellationPending { get; }
        void ReportProgress(int percent);
    }

    /// <summary>Hands a BackgroundWorker to an ao; without one there is no progress and no cancel.</summary>
    internal class ActionWorker : IActionWorker
    {
        private readonly BackgroundWorker _worker;

        public ActionWorker(BackgroundWorker worker) { _worker = worker; }

        public bool CancellationPending { get { return _worker != null && _worker.CancellationPending; } }

        public void ReportProgress(int percent)
        {
            if (_worker != null && _worker.WorkerReportsProgress)
                _worker.ReportProgress(percent);
        }
    }

    public interface IActionGet { object Get(string key, string param); }

    public interface IActionPost { object Post(object rec, string key, string param); }

    public interface IActionPostAsync { object PostAsync(object rec, object query, string param, IActionWorker worker); }

    public interface IActionSelect { object Select(object query, object rec, string key, string param); }

    public interface IRecordDelete { void Delete(); }

    public interface IRecordUpdate { void Update(); }

    public interface IRecordResync { bool Resync(); }

    public abstract class aoBase
    {
        protected aoBase(ISessionContext ctx) { Context = ctx; }

        public ISessionContext Context { get; private set; }

        private SqlDatabase Database { get { return ((IDatabaseContext)Context).Database; } }

        protected SqlDatabaseScope DefaultScope { get { return Database.DefaultScope; } }

        protected SqlDatabaseScope BeginTran() { return Database.CreateScope(false); }

        protected T DataAccess<T>() where T : new() { return new T(); }
    }

    public static class ParamEncoder
    {
        public static string EncodeKey(int key) { return key.ToString(System.Globalization.CultureInfo.InvariantCulture); }

        public static int DecodeKey(string key)
        {
            return string.IsNullOrEmpty(key) ? 0 : int.Parse(key, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A row over a record: its changes and its notifications.</summary>
    public abstract class borBase<TDor> : INotifyPropertyChanged where TDor : class
    {
        protected TDor REC { get; private set; }

        public abstract int ID { get; }

        protected virtual void RecordInit(TDor rec) { REC = rec; }

        protected internal TDor RecordPack() { return REC; }

        /// <summary>The list that holds the row, if any.</summary>
        protected virtual IBindingList RecordList { get { return null; } }

        protected void RegisterChange(string name)
        {
            var rec = REC as dorBase;
            if (rec != null)
                rec.RegisterChange();
            NotifyChanges(name);
        }

        protected void NotifyChanges(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public virtual bool HasChanges()
        {
            var rec = REC as dorBase;
            return rec != null && rec.HasChanges;
        }

        protected internal void AcceptChanges()
        {
            var rec = REC as dorBase;
            if (rec != null)
                rec.AcceptChanges();
        }

        protected internal virtual void ObjectSynch(object dat, string key)
        {
            RecordInit((TDor)dat);
            NotifyChanges(null);
        }

        protected internal virtual object ObjectExtract(string key) { return RecordPack(); }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class boList<TBor, TDor> : BindingList<TBor> where TBor : borBase<TDor> where TDor : class
    {
        public IEnumerable<TBor> GetChanges()
        {
            return this.Where(r => r.HasChanges()).ToArray();
        }

        /// <summary>Sorts rows that compare themselves.</summary>
        internal void Sort()
        {
            if (!typeof(IComparable<TBor>).IsAssignableFrom(typeof(TBor)))
                return;
            var rows = this.ToList();
            rows.Sort();
            RaiseListChangedEvents = false;
            ClearItems();
            foreach (var row in rows)
                Add(row);
            RaiseListChangedEvents = true;
            ResetBindings();
        }
    }

    public class boProxy<TBor, TDor> where TBor : borBase<TDor> where TDor : class
    {
        public TDor Pack(TBor bor) { return bor.RecordPack(); }
    }

    /// <summary>A worksheet of rows that an asynchronous ao computes and saves.</summary>
    public abstract class boBaseWorksheet<TBor, TDor, TAo> : boBase<TAo>, IEnumerable<TBor>
        where TBor : borBase<TDor> where TDor : class where TAo : aoBase
    {
        protected readonly boProxy<TBor, TDor> _proxy = new boProxy<TBor, TDor>();
        private readonly boList<TBor, TDor> _list = new boList<TBor, TDor>();

        protected boBaseWorksheet(IBusinessContext ctx) : base(ctx) { }

        public BindingList<TBor> List { get { return _list; } }

        protected void LoadItem(TBor item) { _list.Add(item); }

        protected void Load() { _list.Sort(); }

        public TBor Get(int id) { return _list.FirstOrDefault(r => r.ID == id); }

        protected object BaseGet(string key, string param) { return ((IActionGet)Action).Get(key, param); }

        protected object BasePostAsync(BackgroundWorker worker, object rec, object query, string param)
        {
            return ((IActionPostAsync)Action).PostAsync(rec, query, param, new ActionWorker(worker));
        }

        public IEnumerator<TBor> GetEnumerator() { return _list.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>An editable list of rows that its ao selects, updates and deletes.</summary>
    public abstract class boListEdit<TBor, TDor, TAo> : boBase<TAo>
        where TBor : borBase<TDor> where TDor : class where TAo : aoBase
    {
        private readonly BindingList<TBor> _list = new BindingList<TBor>();
        private rrTable _table;

        protected boListEdit(IBusinessContext ctx) : base(ctx) { }

        protected abstract rrTable GetTable();

        protected abstract TBor CreateRec(TDor dor);

        public BindingList<TBor> List { get { return _list; } }

        public rrTable GetListTable() { return _table ?? (_table = GetTable()); }

        /// <summary>Fills the list with the rows that the query, key and param select.</summary>
        public void Select(rrTableQuery query, string key, string param)
        {
            _list.Clear();
            var rows = (TDor[])((IActionSelect)Action).Select(query, null, key, param);
            if (rows != null)
                foreach (var row in rows)
                    _list.Add(CreateRec(row));
        }

        public void Update(TBor bor)
        {
            bor.ObjectSynch(((IActionPost)Action).Post(bor.RecordPack(), null, null), null);
        }

        public void Delete(TBor bor)
        {
            ((IActionPost)Action).Post(bor.RecordPack(), ParamEncoder.EncodeKey(bor.ID), null);
            _list.Remove(bor);
        }

        /// <summary>Reloads the row by the table's key; false when it is gone.</summary>
        public bool Resync(TBor bor)
        {
            rrTable table = GetListTable();
            var key = new rrTableColumn(table.Key, null, rrTableColumnType.Physical);
            var filter = new rrFilterConditions(table);
            filter.AddFilter(key, rrFilterComparisionOperator.Equal, typeof(TDor).GetProperty(table.Key).GetValue(bor.RecordPack()));
            var query = new rrTableQuery(table);
            query.SystFilters = filter.GetSqlConditions(false);
            var rows = (TDor[])((IActionSelect)Action).Select(query, null, null, null);
            if (rows == null || rows.Length == 0)
                return false;
            bor.ObjectSynch(rows[0], null);
            return true;
        }
    }

    /// <summary>One record that its ao gets and posts.</summary>
    public abstract class boBaseRecord<TBoa, TDor, TAo> : boBase<TAo>
        where TBoa : borBase<TDor> where TDor : class where TAo : aoBase
    {
        protected boBaseRecord(IBusinessContext ctx) : base(ctx) { }

        protected object GetRecord(string key, string param) { return ((IActionGet)Action).Get(key, param); }

        /// <summary>Extracts the record, posts it and synchs the answer back.</summary>
        protected void UpdateCore(TBoa bor, string key, string param)
        {
            object rc = ((IActionPost)Action).Post(bor.ObjectExtract(param), key, param);
            bor.ObjectSynch(rc, param);
        }
    }

    /// <summary>A collection of rows within a record.</summary>
    public abstract class bocBase<TBor, TDor> where TBor : borBase<TDor> where TDor : class
    {
        protected readonly boList<TBor, TDor> _list = new boList<TBor, TDor>();

        public BindingList<TBor> List { get { return _list; } }

        protected void LoadItem(TBor item) { _list.Add(item); }

        protected void Load() { _list.Sort(); }

        public bool HasChanges() { return _list.Any(r => r.HasChanges()); }

        protected void RecordSync(TDor rec, int id)
        {
            var row = _list.FirstOrDefault(r => r.ID == id);
            if (row != null)
                row.ObjectSynch(rec, null);
        }

        protected void AcceptChanges()
        {
            foreach (var row in _list)
                row.AcceptChanges();
        }

        /// <summary>The records of all rows, or of the changed ones.</summary>
        protected TDor[] Pack(bool all)
        {
            return _list.Where(r => all || r.HasChanges()).Select(r => r.RecordPack()).ToArray();
        }
    }
}
