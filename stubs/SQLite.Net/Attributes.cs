// Stand-in for the attributes of SQLite.Net-PCL (SQLite.Net.Attributes): not served by NuGet here.
// SQLiteConnection reads them to find a table's primary key.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}
