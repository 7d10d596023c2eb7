/*
 * Bit flags for opening an SQLite connection and for what table creation adds implicitly.
 */
using System;
using System.Linq.Expressions;
namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 32768,
        FullMutex = 65536,
        SharedCache = 131072,
        PrivateCache = 262144,
        ProtectionComplete = 1048576,
        ProtectionCompleteUnlessOpen = 2097152,
        /// <summary>
        /// This value is ProtectionComplete plus ProtectionCompleteUnlessOpen (1048576 + 2097152),
        /// so it carries both bits.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 3145728,
        ProtectionNone = 4194304
    }
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        /// <summary>
        /// AllImplicit is ImplicitPK combined with ImplicitIndex (1 + 2).
        /// </summary>
        AllImplicit = 3,
        AutoIncPK = 4
    }
}
