// Stand-in for SQLite.Net-PCL (not served by any registry here): its mapping attributes.
// The served sqlite-net-pcl does the storage; SQLiteConnection applies these attributes to its mappings.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : SQLite.AutoIncrementAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }
}
