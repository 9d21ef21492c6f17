/*
 * Splits a connection string into its parts using DbConnectionStringBuilder, whose key lookup
 * ignores case. Database, User, Password, Port and Server are all required; each is checked in
 * that order and the first missing one throws an InvalidOperationException naming it.
 */
using GALMEZA.Settings.Database.Models;
using System;
using System.Data.Common;

namespace GALMEZA.Settings.Database.Utils
{
    public static class DatabaseConnectionStringUtilites
    {
        public static SimpleDatabaseConnectionData ParseFromConnectionString(string connectionString)
        {
            var builder = new DbConnectionStringBuilder
            {
                ConnectionString = connectionString
            };
            if (!(builder.TryGetValue("Database", out var db) && db is string dbName))
            {
                throw new InvalidOperationException("Could not get database name from connection string");
            }
            if (!(builder.TryGetValue("User", out var user) && user is string userVal))
            {
                throw new InvalidOperationException("Could not get user from connection string");
            }
            if (!(builder.TryGetValue("Password", out var pass) && pass is string passVal))
            {
                throw new InvalidOperationException("Could not get password from connection string");
            }
            if (!(builder.TryGetValue("Port", out var port) && port is string portVal))
            {
                throw new InvalidOperationException("Could not get port from connection string");
            }
            if (!(builder.TryGetValue("Server", out var host) && host is string hostVal))
            {
                throw new InvalidOperationException("Could not get server from connection string");
            }
            // Convert.ToInt32 throws a FormatException for non-numeric text and an
            // OverflowException outside the int range.
            int portInt = Convert.ToInt32(portVal);
            // The last argument joins host and port; for example, Server=db and Port=5432 give
            // port 5432 and the address "db:5432".
            return new SimpleDatabaseConnectionData(dbName, userVal, passVal, portInt, hostVal, $"{hostVal}:{portInt}");
        }

    }
}
