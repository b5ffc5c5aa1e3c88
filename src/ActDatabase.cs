/*
 * Wraps an ActFramework instance and exposes read-only views of its database: schema version,
 * remote status, logged-in users and lock state. Every property except Version and actMinDate
 * queries the framework each time it is read, so no value is cached.
 */
using Act.Framework;
using System;
using System.Text;
using static Act.Framework.ActDatabase;

namespace IxviVex
{
    public class ActDatabase
    {
        ActFramework actfwk;

        public Assembly Version { get; private set; }

        public bool isRemoteDatabase { get { return actfwk.ActDatabase.IsSubscriber; } }
        public static DateTime actMinDate { get { return new DateTime(1900, 1, 1); } }

        /// <summary>
        /// The schema version is read once, at construction. A null framework therefore throws here
        /// rather than on first property access.
        /// </summary>
        public ActDatabase(ActFramework actFwk)
        {
            actfwk = actFwk;
            string schemaVer = actfwk.ActDatabase.SchemaVersion;
            Version = new Assembly(schemaVer);
        }

        public bool IsRemoteDB { get { return actfwk.ActDatabase.IsSubscriber; } }

        public bool CanLockImmediately { get { return actfwk.Database.CanILockImmediately(); } }

        public int NumberOfLoggedInUsers { get { return actfwk.ActDatabase.GetActiveUsersCount(); } }

        /// <summary>
        /// Produces one user name per line, each followed by a newline. A null or empty session
        /// list gives an empty string.
        /// </summary>
        public string LoggedInUserNames
        {
            get
            {
                var sb = new StringBuilder();
                var userList = GetLoggedInUsers;
                if (userList != null)
                    foreach (var user in userList) { sb.AppendLine(user.UserName); }
                return sb.ToString();
            }
        }

        public SessionUser[] GetLoggedInUsers { get { return actfwk.ActDatabase.GetSessionUsers(); } }

        /// <summary>
        /// Each read fetches lock information afresh, and each lock-state check below fetches it
        /// again, so two checks in a row may see different states.
        /// </summary>
        public DatabaseLockInformation GetDBLockInfo { get { return actfwk.ActDatabase.RetrieveDatabaseLockInfo(); } }

        /// <summary>
        /// Locked, Unlocked, Pending
        /// </summary>
        public DatabaseLockType GetDBLockStatus { get { return GetDBLockInfo.LockType; } }

        /// <summary>
        /// Returns the current DB Lock state
        /// </summary>
        public bool isDBLocked { get { return GetDBLockStatus == DatabaseLockType.DatabaseLocked; } }

        /// <summary>
        /// Returns the current DB Unlock state.
        /// </summary>
        public bool isDBUnlocked { get { return GetDBLockStatus == DatabaseLockType.DatabaseUnlocked; } }

        /// <summary>
        /// Returns the current DB LockPending state.
        /// </summary>
        public bool isDBLockPending { get { return GetDBLockStatus == DatabaseLockType.DatabaseLockPending; } }


    }
}
