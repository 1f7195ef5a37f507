/*
 * Checks that ContextBuilder.Build registers the module on a store database, refuses an HQ
 * database that lacks the module schema, and skips that check for a service context.
 */
using System;
using System.Linq;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.BO;
using Xunit;

namespace MELDADEX.Fashion.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void BuildRegistersTheModuleOnAStoreDatabase()
        {
            var ctx = TestDb.Context();
            new ContextBuilder().Build(ctx);
            var module = ctx.Modules.Single();
            // The number, the title and the builder assembly's version identify the registered
            // module.
            Assert.Equal(120, module.Number);
            Assert.Equal("RMS Fashion", module.Title);
            Assert.Equal(typeof(ContextBuilder).Assembly.GetName().Version, module.Version);
        }

        [Fact]
        public void BuildFailsWithoutTheModuleSchemaAndRegistersNothing()
        {
            var ctx = TestDb.Context(TestDb.HQName);
            // The failure message names ICW_Item, and the failed Build leaves no module behind.
            var ex = Assert.Throws<Exception>(() => new ContextBuilder().Build(ctx));
            Assert.Contains("ICW_Item", ex.Message);
            Assert.Empty(ctx.Modules);
        }

        [Fact]
        public void AServiceContextSkipsTheCheck()
        {
            // This uses the same HQ database as above, but a Service context builds without the
            // check.
            var ctx = new BusinessContext(ContextTypeEnum.Service, new SqlDatabase(TestDb.Connection(TestDb.HQName), "Store"));
            new ContextBuilder().Build(ctx);
            Assert.Equal(120, ctx.Modules.Single().Number);
        }
    }
}
