namespace GALMEZA.Settings.Database.Models
{
    /// <summary>
    /// Connection values read from a connection string; ServerAndPort joins them as "server:port".
    /// </summary>
    public record SimpleDatabaseConnectionData(string DatabaseName, string Username, string Password, int Port, string Server, string ServerAndPort);
}
