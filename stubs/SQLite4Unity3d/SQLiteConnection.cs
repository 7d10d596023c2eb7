// Stand-in for the SQLite4Unity3d asset (a fork of sqlite-net; not available here): a thin adapter
// over the NuGet package sqlite-net-pcl. The game's own SQLite4Unity3d/SQLite.cs declares the flag
// enums; they arrive here as Enum and have sqlite-net's values.
using System;
using System.Collections;

namespace SQLite4Unity3d
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    public class SQLiteConnection
    {
        readonly SQLite.SQLiteConnection _db;

        public SQLiteConnection(string databasePath, Enum openFlags, bool storeDateTimeAsTicks = true)
        {
            _db = new SQLite.SQLiteConnection(databasePath, (SQLite.SQLiteOpenFlags)Convert.ToInt32(openFlags), storeDateTimeAsTicks);
        }

        // sqlite-net reads only its own attributes, so [PrimaryKey, AutoIncrement] above are not seen:
        // a property named "id" is made the auto-increment key by name instead (ids 1, 2, 3, ...).
        public int CreateTable<T>()
        {
            return (int)_db.CreateTable<T>(SQLite.CreateFlags.ImplicitPK | SQLite.CreateFlags.AutoIncPK);
        }

        public SQLite.TableQuery<T> Table<T>() where T : new() => _db.Table<T>();

        public int Insert(object obj) => _db.Insert(obj);

        public int InsertAll(IEnumerable objects) => _db.InsertAll(objects);
    }
}
