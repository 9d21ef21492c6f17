using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;

using Newtonsoft.Json;



namespace GALMEZA.Settings.Models
{
    [JsonConverter(typeof(JsonAdvConverter))]
    /// <summary>
    ///  Settings for connecting to ICT hardware for control.
    /// </summary>
    public record CLIsettings
    {
        // ========================================================================
        //                              Default values
        // ========================================================================
        private const string DefaultPath = "";

        // ========================================================================
        //                                 Members
        // ========================================================================
        /// <summary>
        ///  Represents whether this CLI connection is enabled.
        ///  <para>If enabled, the application tries to establish connection to the hardware with provided settings.</para>
        ///  <para><see langword="false"/> for disabled, <see langword="true"/> for enabled.</para>
        /// </summary>
        /// <remarks>
        ///  Defaults to <see langword="false"/>.
        /// </remarks>
        public bool Enabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        private bool _isEnabled;

        /// <summary>
        ///  Connection string to use when connecting to the ICT hardware for controll.
        ///  <para>This value can be a global address, the network id (community name) or a DXP serial number</para>
        /// </summary>
        [JsonProperty(PropertyName = "Conn")]
        public string Connection
        {
            get => _connection;
            set => _connection = value;
        }

        /// <summary>
        /// No default is assigned here. After the parameterless constructor this stays null until
        /// set or deserialized.
        /// </summary>
        private string _connection = null!;

        /// <summary>
        ///  Whether this application uses the platform.exe or the remote.exe
        /// </summary>
        /// <remarks>
        ///  Defaults to <see langword="false"/>.
        /// </remarks>
        public bool IsRemote
        {
            get => _isRemote;
            set => _isRemote = value;
        }

        private bool _isRemote;

        /// <summary>
        ///  Path of the executable binary of the external application server process.
        ///  <para>Default value: <see langword="string.Empty"/>.</para>
        /// </summary>
        [JsonDefaultValue(DefaultPath, false)]
        public string ExePath
        {
            get => _path;
            set => _path = value;
        }

        /// <summary>
        /// The parameterless constructor leaves this null. DefaultPath is used only in the
        /// attribute.
        /// </summary>
        private string _path = null!;

        /// <summary>
        ///  Value how long to wait maximum for connecting to the external application.
        ///  <br/>
        ///  Value is in seconds.
        ///  <para>Default value: 10.</para>
        /// </summary>
        [JsonDefaultValue(10, false)]
        public int ConnectionTimeout
        {
            get => _connectionTimeout;
            set => _connectionTimeout = value;
        }

        /// <summary>
        /// The parameterless constructor leaves this at 0. The value 10 appears only in the
        /// attribute.
        /// </summary>
        private int _connectionTimeout;

        /// <summary>
        /// Arguments are stored as given, with no validation of the connection string, path or
        /// timeout.
        /// </summary>
        public CLIsettings(bool enabled, string connection, bool isRemote, string exePath, int connectionTimeout)
        {
            Enabled = enabled;
            Connection = connection;
            IsRemote = isRemote;
            ExePath = exePath;
            ConnectionTimeout = connectionTimeout;
        }

        /// <summary>
        /// This leaves Enabled and IsRemote false, ConnectionTimeout 0, and Connection and ExePath
        /// null.
        /// </summary>
        public CLIsettings()
        {
        }
    }
}
