/*
 * Registers the RMS Fashion module with a business context. Unless the context is a Service
 * context or is not a database context, it first checks the module's database through
 * DatabaseAdmin. The check and the registration use the same cached descriptor.
 */
using MELDADEX.Fashion.DB;
using MELDADEX.APP.BO;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using System.Reflection;

namespace MELDADEX.Fashion.BO
{
    public class ContextBuilder : ContextBuilderBase, IContextBuilder
    {
        public const int MOD_NUMBER = 120;
        public const string MOD_TITLE = "RMS Fashion";
        private static ModuleDescriptor _DESCRIPTOR = null;

        public void Build(IBusinessContext ctx)
        {
            // Skip the database check for Service context
            if (ctx.Descriptor.Type != ContextTypeEnum.Service)
            {
                var dbctx = ctx as IDatabaseContext;
                if (dbctx != null)
                {
                    var dba = new DatabaseAdmin(GetDescriptor());
                    // A failed check throws with the admin's error message, so the module is not
                    // registered when its database does not pass the check.
                    if (!dba.Check(dbctx.Database.DefaultScope))
                        throw new System.Exception(dba.ErrorMessage);
                }
            }

            BuildModule(ctx);
        }

        public void BuildModule(IBusinessContext ctx)
        {
            RegisterModule(ctx, GetDescriptor());
        }

        public static ModuleDescriptor GetDescriptor()
        {
            // Built on the first call and reused afterwards, with the version read from the
            // executing assembly.
            if (_DESCRIPTOR == null)
            {
                _DESCRIPTOR = new ModuleDescriptor(
                    MOD_NUMBER,
                    MOD_TITLE,
                    Assembly.GetExecutingAssembly().GetName().Version
                    );
            }
            return _DESCRIPTOR;
        }
    }
}
