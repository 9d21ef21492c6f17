using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Text;


namespace GALMEZA.Settings.Models
{
    /// <summary>
    /// Serialization goes through JsonAdvConverter. The JsonDefaultValue attributes below pair each
    /// member with the same constant that the parameterless constructor assigns.
    /// </summary>
    [JsonConverter(typeof(JsonAdvConverter))]
    /// <summary>
    ///  Class containing settings regarding the use of barcodes and barcode scanners in the application.
    /// </summary>
    public record BarcodeSettings : BindableRecordBase
    {
        // ========================================================================
        //                              Default values
        // ========================================================================
        private const bool _defaultEnabled = false;
        private const bool _defaultChangeOnKanban = false;
        private const bool _defaultChangeOnPartNumber = false;
        private const int _defaultTimeBetweenReads = 1000;
        private const int _defaultScanTimeout = -1;
        private const string _defaultScannerCommand = "";

        // ========================================================================
        //                                 Members
        // ========================================================================

        /// <summary>
        ///  Normalized topology object from test execution data. When present,
        ///  all serialized scan settings are preserved, not only parser fields.
        /// </summary>
        public JToken? PanelScanSettings
        {
            // Unlike the other members, this property is assigned directly rather than through
            // SetProperty. It carries no JsonDefaultValue attribute.
            get => _panelScanSettings;
            set => _panelScanSettings = value;
        }

        private JToken? _panelScanSettings;

        /// <summary>
        ///  Represents whether the Barcode subsystem is enabled.
        ///  <para/>
        ///  Barcode subsystem is used for reading barcodes, for example when waiting for the barcode scanner to give a kanban, or for verifying a kit at kit insertion.
        /// </summary>
        [JsonDefaultValue(_defaultEnabled, false)]
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        private bool _enabled;

        /// <summary>
        ///  Determine whether switching on kanban change is enabled in the application.
        /// </summary>
        [JsonDefaultValue(_defaultChangeOnKanban, false)]
        public bool ChangeOnKanban
        {
            get => _changeOnKanban;
            set => SetProperty(ref _changeOnKanban, value);
        }

        private bool _changeOnKanban;

        /// <summary>
        ///  Determine whether switching on part number change is enabled in the application.
        /// </summary>
        [JsonDefaultValue(_defaultChangeOnPartNumber, false)]
        public bool ChangeOnPartNumber
        {
            get => _changeOnPartNumber;
            set => SetProperty(ref _changeOnPartNumber, value);
        }

        private bool _changeOnPartNumber;

        /// <summary>
        ///  Dictionary mapping string keys to regular expression patterns used to
        ///  parse barcode scanner input.
        /// </summary>
        [JsonProperty(PropertyName = "Parsers")]
        public Dictionary<string, string>? ParsersDic
        {
            get => _parsersDic;
            set => SetProperty(ref _parsersDic, value);
        }

        private Dictionary<string, string>? _parsersDic;

        /// <summary>
        ///  Minimum time (in milliseconds) between two consecutive barcode reads.
        /// </summary>
        [JsonDefaultValue(_defaultTimeBetweenReads, false)]
        public int TimeBetweenReads
        {
            get => _timeBetweenReads;
            set => SetProperty(ref _timeBetweenReads, value);
        }

        private int _timeBetweenReads;

        /// <summary>
        ///  Command or configuration string sent to the barcode scanner device.
        /// </summary>
        [JsonDefaultValue(_defaultScannerCommand, false)]
        public string? ScannerCommand
        {
            get => _scannerCommand;
            set => SetProperty(ref _scannerCommand, value);
        }

        private string? _scannerCommand;

        /// <summary>
        ///  Maximum time (in milliseconds) to wait for a barcode scan operation to complete.
        ///  <para/><c>-1</c> represents infinite timeout.
        /// </summary>
        [JsonDefaultValue(_defaultScanTimeout, false)]
        public int ScanTimeout
        {
            get => _scanTimeout;
            set => SetProperty(ref _scanTimeout, value);
        }

        private int _scanTimeout;

        /// <summary>
        ///  Initializes a new instance of the <see cref="BarcodeSettings"/> record with
        ///  the specified initialization parameters.
        /// </summary>
        public BarcodeSettings(bool enabled, bool changeOnKanban, bool changeOnPartNumber, Dictionary<string, string>? parsersDic, int timeBetweenReads, string? scannerCommand, int scanTimeout)
        {
            Enabled = enabled;
            ChangeOnKanban = changeOnKanban;
            ChangeOnPartNumber = changeOnPartNumber;
            // The caller's dictionary is stored as given, not copied, so later changes to it show
            // through this record.
            ParsersDic = parsersDic;
            TimeBetweenReads = timeBetweenReads;
            ScannerCommand = scannerCommand;
            ScanTimeout = scanTimeout;
        }

        /// <summary>
        ///  Instantiates a new instance of the <see cref="BarcodeSettings"/> record.
        /// </summary>
        public BarcodeSettings()
        {
            // ParsersDic is left null here, so TryGetRegexPattern throws until a dictionary is
            // assigned or deserialized.
            Enabled = _defaultEnabled;
            ChangeOnKanban = _defaultChangeOnKanban;
            ChangeOnPartNumber = _defaultChangeOnPartNumber;
            TimeBetweenReads = _defaultTimeBetweenReads;
            ScannerCommand = _defaultScannerCommand;
            ScanTimeout = _defaultScanTimeout;
        }

        /// <summary>
        ///  Tries to get a regex pattern by key from the loaded parser dictionary.
        /// </summary>
        /// <param name="key">Key of the regex pattern to get.</param>
        /// <param name="pattern">Retrieved regex pattern.</param>
        /// <returns>True: parser key was found. False: parser key was not found.</returns>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="InvalidOperationException"/>
        public bool TryGetRegexPattern(string key, out string? pattern)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("'key' cannot be null or empty.", nameof(key));
            }

            // A null dictionary is treated as a configuration error and throws. A key that is
            // merely missing returns false with a null pattern.
            if (ParsersDic is null)
            {
                throw new InvalidOperationException("Dictionary is null.");
            }

            // Key matching follows the comparer the dictionary was built with.
            return ParsersDic.TryGetValue(key, out pattern);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // This keeps the usual record text shape, "BarcodeSettings { members }".
            StringBuilder builder = new();

            builder.Append("BarcodeSettings");
            builder.Append(" { ");

            // This PrintMembers always returns true, so the space before the closing brace is
            // always written.
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }

        /// <inheritdoc/>
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The separator is needed only when the base record printed members of its own.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            // Appending a null token or string adds nothing. A JToken prints as its JSON text.
            builder.Append("PanelScanSettings = "); builder.Append(PanelScanSettings);
            builder.Append(", Enabled = "); builder.Append(Enabled.ToString());
            builder.Append(", ChangeOnKanban = "); builder.Append(ChangeOnKanban.ToString());
            builder.Append(", ChangeOnPartNumber = "); builder.Append(ChangeOnPartNumber.ToString());
            // Dictionary does not override ToString, so this prints the type name rather than the
            // parser entries.
            builder.Append(", ParsersDic = "); builder.Append(ParsersDic);
            builder.Append(", TimeBetweenReads = "); builder.Append(TimeBetweenReads.ToString());
            builder.Append(", ScannerCommand = "); builder.Append(ScannerCommand);
            builder.Append(", ScanTimeout = "); builder.Append(ScanTimeout.ToString());

            return true;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // This folds every field compared in Equals into the hash, so equal records hash
            // alike. The multiplication wraps on overflow in the default unchecked context.
            int hash = base.GetHashCode();

            hash = (hash * -1521134295) + EqualityComparer<JToken?>.Default.GetHashCode(_panelScanSettings!);
            hash = (hash * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(_enabled);
            hash = (hash * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(_changeOnKanban);
            hash = (hash * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(_changeOnPartNumber);
            // Dictionary uses reference equality for both hashing and Equals. Two records holding
            // separate dictionaries with identical entries are therefore unequal.
            hash = (hash * -1521134295) + EqualityComparer<Dictionary<string, string>?>.Default.GetHashCode(_parsersDic!);
            hash = (hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(_timeBetweenReads);
            hash = (hash * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(_scannerCommand!);
            hash = (hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(_scanTimeout);

            return hash;
        }

        /// <inheritdoc/>
        public virtual bool Equals(BarcodeSettings? other)
            => ReferenceEquals(this, other)
            || (base.Equals(other)
            && EqualityComparer<JToken?>.Default.Equals(_panelScanSettings, other!._panelScanSettings)
                && EqualityComparer<bool>.Default.Equals(_enabled, other._enabled)
                && EqualityComparer<bool>.Default.Equals(_changeOnKanban, other._changeOnKanban)
                && EqualityComparer<bool>.Default.Equals(_changeOnPartNumber, other._changeOnPartNumber)
                && EqualityComparer<Dictionary<string, string>?>.Default.Equals(_parsersDic, other._parsersDic)
                && EqualityComparer<int>.Default.Equals(_timeBetweenReads, other._timeBetweenReads)
                && EqualityComparer<string?>.Default.Equals(_scannerCommand, other._scannerCommand)
                && EqualityComparer<int>.Default.Equals(_scanTimeout, other._scanTimeout));

        /// <inheritdoc/>
        protected BarcodeSettings(BarcodeSettings original) : base(original)
        {
            // With-expressions come through here and copy references. Copies share the same
            // PanelScanSettings token and parser dictionary, so mutating either one affects both.
            _panelScanSettings = original._panelScanSettings;
            _enabled = original._enabled;
            _changeOnKanban = original._changeOnKanban;
            _changeOnPartNumber = original._changeOnPartNumber;
            _parsersDic = original._parsersDic;
            _timeBetweenReads = original._timeBetweenReads;
            _scannerCommand = original._scannerCommand;
            _scanTimeout = original._scanTimeout;
        }
    }
}
