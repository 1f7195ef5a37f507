// The host's part: a context over the store database named on the command line, the retail descriptor
// in its storage, and the module's registration.
using System;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.BO;
using MELDADEX.RMS.DB;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- \"Data Source=localhost;Initial Catalog=fashion_store;User ID=fashion;Password=fashion\"");
            return 2;
        }

        var ctx = new BusinessContext(ContextTypeEnum.Client, new SqlDatabase(args[0], "Store"));
        ctx.Storage.Write(new DescriptorRms { Number = 3 });
        try
        {
            new ContextBuilder().Build(ctx);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }

        foreach (var module in ctx.Modules)
            Console.WriteLine("{0} {1} {2}", module.Number, module.Title, module.Version);
        return 0;
    }
}
