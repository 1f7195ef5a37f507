/*
 * Checks a database for the module's schema objects: Check tests each listed name with
 * Helper.TableExists in order and stops at the first one missing. It then leaves a message in
 * ErrorMessage naming the module's title and that object.
 */
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.Common;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// Checks that a database holds the module's schema objects (fashion.sql).
    /// </summary>
    public class DatabaseAdmin
    {
        private static readonly string[] Objects = { "ICW_Item" };
        private readonly ModuleDescriptor _descriptor;

        public DatabaseAdmin(ModuleDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        public string ErrorMessage { get; private set; }

        public bool Check(SqlDatabaseScope scope)
        {
            foreach (string name in Objects)
            {
                if (!Helper.TableExists(scope, name))
                {
                    ErrorMessage = ResFashionText.Text("ERR_SCHEMA", _descriptor.Title, name);
                    return false;
                }
            }
            // Cleared so that a message from an earlier failed Check is not left behind.
            ErrorMessage = null;
            return true;
        }
    }
}
