/*
 * Exposes item records through a generic action interface. Select passes the query and decoded key
 * to the item data object. Post saves one record in a transaction, updating it when the key is
 * empty and deleting it otherwise.
 */
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.DB;

namespace MELDADEX.Fashion.BO
{
    public class aoICWItem : aoBase, IActionSelect, IActionPost
    {
        /// <summary>
        /// Force all default constructors to be called.
        /// </summary>
        ///
        public aoICWItem(ISessionContext ctx): base(ctx) {}

        #region IActionSelect Members

        public object Select(object query, object rec, string key, string param)
        {
            return doICWItem.Select(DefaultScope, (rrTableQuery)query, ParamEncoder.DecodeKey(key), param);
        }

        #endregion

        #region IActionPost Members

        public object Post(object rec, string key, string param)
        {
            if(rec == null)
                throw new System.ArgumentNullException("record");

            dorICWItemBase item = (dorICWItemBase)rec;

            // Commit is reached only after Update or Delete returns, so an exception from either
            // skips it.
            using (SqlDatabaseScope scope = BeginTran())
            {
                if(string.IsNullOrEmpty(key))
                    // Update.
                    Update(scope, item);
                else
                    // Delete.
                    Delete(scope, item);

                scope.Commit();
            }

            // AcceptChanges runs only if Commit returned without throwing, so a failed save leaves
            // the record's changes pending.
            item.AcceptChanges();
            return item;
        }

        #endregion

        private void Update(SqlDatabaseScope scope, dorICWItemBase item)
        {
            DataAccess<doICWItem>().Update(scope, item);
        }

        private void Delete(SqlDatabaseScope scope, dorICWItemBase item)
        {
            DataAccess<doICWItem>().Delete(scope, item);

            // A zero ItemClassID means there is no class to remove; otherwise the class is deleted
            // in the same transaction, right after the item.
            if(item.ItemClassID == 0)
                return;

            DataAccess<doICWItem>().DeleteClass(scope, item);
        }
    }
}
