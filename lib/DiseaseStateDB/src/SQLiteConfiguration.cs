using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace DiseaseStateDB
{
    /// <summary>
    /// Registers the SQLite ADO.NET and EF6 provider factories and the EF provider services in
    /// code, as 001's SQLiteConfiguration does. Entity Framework finds this class beside
    /// DiseaseStateEntities on the context's first use, so callers need no config file entries.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            var services = (System.Data.Entity.Core.Common.DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices));
            SetProviderServices("System.Data.SQLite", services);
            // The connection strings name provider=System.Data.SQLite.EF6, and SaveChanges looks the
            // services up under that factory's name.
            SetProviderServices("System.Data.SQLite.EF6", services);
        }
    }
}
