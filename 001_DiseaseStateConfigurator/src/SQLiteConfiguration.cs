/*
 * Entity Framework configuration that registers the SQLite ADO.NET factory under both provider
 * names and takes EF provider services from the EF6 factory. The view model installs it before
 * opening the context.
 */
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace DiseaseStateConfigurator
{
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (System.Data.Entity.Core.Common.DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)));
        }
    }
}
