// Stand-in for SQLite.Net-PCL's platform layer (SQLite.Net.Interop and a SQLite.Net.Platform.* package):
// not served by NuGet here. The native SQLite comes with Microsoft.Data.Sqlite, so the platform
// object only names the machine the app runs on.
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.Generic
{
    public class SQLitePlatformGeneric : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}
