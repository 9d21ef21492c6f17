// Stand-in for the GALMEZA.CommonModels sibling library, which no registry serves: the enums,
// interfaces, state-machine signal and named-pipe client that the settings library uses.
using System.IO.Pipes;
using System.Text;

namespace GALMEZA.CommonModels
{
    public enum HardwareDeviceType
    {
        Unknown,
        BarcodeScanner
    }

    /// <summary>
    /// Lowest level first.
    /// </summary>
    public enum WorkerUserLevel
    {
        Operator,
        Maintenance,
        Administrator
    }

    public enum TestRunPrintMode
    {
        Disabled,
        AlwaysPrint
    }
}

namespace GALMEZA.CommonModels.Interfaces
{
    public interface IHardwareSerializableDescriptor
    {
        int Id { get; }
        string Name { get; }
        HardwareDeviceType DeviceType { get; }
        bool Enabled { get; }
        string ConnectionStr { get; }
        Dictionary<string, object> Data { get; }
        List<int> NestIndexes { get; }
    }

    public interface IEditableSettingDescriptor
    {
        /// <summary>
        /// Rebuilds the editable forms from the stored values.
        /// </summary>
        void UpdateEditableData();

        /// <summary>
        /// Writes the editable forms back into the stored values.
        /// </summary>
        void UpdateSerializableData();
    }
}

namespace GALMEZA.CommonModels.Enums
{
    public enum IOType
    {
        Input,
        Output
    }

    public enum IODeviceType
    {
        Physical
    }
}

namespace GALMEZA.CommonModels.Services
{
    public static class PipeService
    {
        private const int _connectTimeoutMs = 5000;

        /// <summary>
        /// Connects to the named pipe on the given server ("." is this machine) and writes the
        /// message as UTF-8.
        /// </summary>
        public static void SendToServer(string serverName, string pipeName, string message)
        {
            using var client = new NamedPipeClientStream(serverName, pipeName, PipeDirection.Out);
            client.Connect(_connectTimeoutMs);
            using var writer = new StreamWriter(client, Encoding.UTF8);
            writer.Write(message);
            writer.Flush();
        }
    }
}

namespace GALMEZA.CommonModels.StateMachine
{
    public record StateMachineSignal(int Id, string? EnglishDescription, string? SpanishDescription);
}
