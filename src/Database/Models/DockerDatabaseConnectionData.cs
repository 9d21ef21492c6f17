namespace GALMEZA.Settings.Database.Models
{
    /// <summary>
    /// What a connection to a database inside a Docker container needs.
    /// </summary>
    public record DockerDatabaseConnectionData(string ContainerName, string Username, string Password, string DatabaseName);
}
