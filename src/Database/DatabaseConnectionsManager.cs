/*
 * Loads databaseConnections.json into one shared configuration and answers connection lookups from
 * it. Instance lazily creates the single shared manager, and later callers reuse it.
 * GetDockerConnectionData chains the other calls: it fetches the named connection string, parses
 * it with DatabaseConnectionStringUtilites, reads the Docker container name, and combines
 * container, user, password and database name into one result. Failures along that chain surface
 * as exceptions rather than nulls.
 */
using GALMEZA.Settings.Database.Models;
using GALMEZA.Settings.Database.Utils;
using Microsoft.Extensions.Configuration;
using System;
using System.Threading;

namespace GALMEZA.Settings.Database
{
    public class DatabaseConnectionsManager
    {
        public const string DatabaseConnectionsDefaultPath = "databaseConnections.json";
        public const string DockerSection   = "Docker";
        public const string DockerContainerName = "ContainerName";

        private static DatabaseConnectionsManager? _instance = null;
        public static DatabaseConnectionsManager Instance
        {
            get
            {
                // Unlocked fast path: once the instance exists, callers return it without taking
                // the lock.
                if (_instance == null)
                {
                    lock (_lock) // Ensure thread safety
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited, so concurrent first callers build only
                        // one.
                        _instance ??= new DatabaseConnectionsManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Static initializers run before Instance can first execute, so the lock exists even
        /// though it is declared below the property.
        /// </summary>
        private static readonly Lock _lock = new();
        public IConfiguration Config { get; }
        public DatabaseConnectionsManager()
        {
            // The file is added as required, so Build throws when it cannot be found, and the
            // first Instance access fails with it.
            Config = new ConfigurationBuilder()
           .AddJsonFile(DatabaseConnectionsDefaultPath)
           .Build();
        }

        /// <summary>
        /// retrieves the connection string for the specified connection name.
        /// </summary>
        public string? GetConnectionString(string name)
        {
            // Looks the name up under the ConnectionStrings section and yields null when no entry
            // has that name.
            return Config.GetConnectionString(name);
        }
        public string GetDockerContainerName()
        {
            // Reads the ContainerName value inside the Docker section of the same file.
            string? dockerContainerName = (Config.GetSection(DockerSection) 
                ?? throw new InvalidOperationException($"Section '{DockerSection}' not found in the file '{DatabaseConnectionsDefaultPath}'"))
                .GetValue<string>(DockerContainerName);
            // Missing and empty values are both rejected, so a returned name is never null or
            // empty.
            if (string.IsNullOrEmpty(dockerContainerName))
            {
                throw new InvalidOperationException("Docker container name cannot be empty or null");

            }
            return dockerContainerName;
        }

        public DockerDatabaseConnectionData GetDockerConnectionData(string connectionName)
        {
            // Null or empty names are rejected before any lookup.
            ArgumentException.ThrowIfNullOrEmpty(connectionName);
            string? connection = GetConnectionString(connectionName);
            if (string.IsNullOrEmpty(connection))
            {
                throw new InvalidOperationException($"Could not get a databse connection string with the name '{connectionName}'");
            }
            // Parsing throws when any of the five required keys is absent or the port is not
            // numeric, so a malformed string fails here.
            SimpleDatabaseConnectionData? connData = DatabaseConnectionStringUtilites.ParseFromConnectionString(connection) ?? throw new InvalidOperationException("Decode connection data from string cannot be null");
            string dbName = connData.DatabaseName;
            string username = connData.Username;
            string password = connData.Password;
            string dockerContainerName = GetDockerContainerName();
            if (string.IsNullOrWhiteSpace(dockerContainerName))
            {
                throw new InvalidOperationException($"Could not get docker container name from connection manager");
            }

            // Argument order is container name, user, password, then database name.
            return new(dockerContainerName, username, password, dbName);
        }
    }
}
