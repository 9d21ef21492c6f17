/*
 * Holds the application's settings as a bindable record whose properties map to JSON node keys,
 * and converts between the stored form and the form the UI edits. Language is stored as the string
 * LanguageStr but edited as the CultureInfo Language. UpdateEditableData turns the stored string
 * into the culture, then cascades into each nested settings object that implements
 * IEditableSettingDescriptor. UpdateSerializableData does the reverse.
 * SetSerializableInstanceProperties uses reflection to copy stored values from a freshly read
 * instance. After such a copy, UpdateEditableData must run before Language is read, and
 * UpdateSerializableData must run before writing.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Models;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace GALMEZA.Settings.Manager;

    /// <summary>
    /// Reading and writing this record as JSON goes through JsonAdvConverter rather than
    /// Newtonsoft's default object handling.
    /// </summary>
    [JsonConverter(typeof(JsonAdvConverter))]
    public record SerializableBaseSettings : BindableRecordBase, IEditableSettingDescriptor
    {
        /// <summary>
        /// Top-level node keys; the group constants name objects that hold nested settings types.
        /// </summary>
        private const string _appLanguageNodePath = "app-language";
        private const string _appSessionGroupPath = "app-session";
        private const string _visionGroupPath = "app-vision";
        private const string _testExecGroupPath = "app-testExecutive";
        private const string _cliGroupKey = "app-clis";
        private const string _accessZonesGroupPath = "app-accessZones"; 
        private const string _themeGroupPath = "app-theme"; 
        private const string _testerGroupPath = "app-tester";
        private const string _printerGroupPath = "app-printer";
        private const string _accessibilitySettingsNodePath = "app-accessibility";

        /// <summary>
        /// Dotted keys name values nested inside a parent group; these sit under the test-executive
        /// group.
        /// </summary>
        private const string _isExpandedDataNodePath = "app-testExecutive.keepIsExpandedData";
        private const string _testRunPrintModeNodePath = "app-testExecutive.printMode";
        private const string _modelParamsPathNodePath = "app-testExecutive.modelParametersPath";
        private const string _testExecBarcodeGroupPath = "app-testExecutive.barcode";
        private const string _httpQueryGroupPath = "app-testExecutive.queries.httpQuery";
        private const string _dataServerGroupPath = "app-testExecutive.queries.dataServer";
        private const string _resultsBackupSettingsNodePath = "app-testExecutive.periodicBackup";
        private const string _testRunExplorerNodePath = "app-explorerPath";
        private const string _scriptEditorNodePath = "app-scriptEditorPath";
        private const string _visionEditorNodePath = "app-visionEditorPath";

        /// <summary>
        /// These fields stay null, zero or false until deserialization or
        /// SetSerializableInstanceProperties fills them.
        /// </summary>
        private string _languageStr = default!;
        private CultureInfo _language = default!;
        private TesterSettings _testerSettings = default!;
        private ThemeSettings _themeSettings = default!;
        private SessionSettings _sessionSettings = default!;
        private string _modelParametersPath = default!;
        private PrinterSettings _printerSettings = default!;
        private HttpQuerySettings _httpQuerySettings = default!;
        private DataServerSettings _dataServerSettings = default!;
        private BarcodeSettings _barcodeSettings = default!;
        private JToken _panelExecution = default!;
        private VisionSettings _visionSettings = default!;
        private Dictionary<string, CLIsettings> _cliSettingsDic = default!;
        private Dictionary<string, AccessZoneSettings> _accessZonesSettings = default!;
        private TestRunPrintMode _testRunMode = default!;
        private string _scriptEditorPath = default!;
        private string _testRunExplorerPath = default!;
        private string _visionEditorPath = default!;
        public bool _keepIsExpandedData;
        private ResultsBackupSettings _resultsBackupSettings = default!;
        private AccessibilitySettings _accessibilitySettings = default!;

        /// <summary>
        /// Records check EqualityContract before comparing fields, so two instances are equal only
        /// if both report this type.
        /// </summary>
        protected override Type EqualityContract
            => typeof(SerializableBaseSettings);

        /// <summary>
        /// This is the stored form of the language, defaulting to "es-MX". Its setter raises no
        /// change notification. UpdateOwnEditableProperties turns it into Language.
        /// </summary>
        [JsonProperty(_appLanguageNodePath)]
        [JsonDefaultValue("es-MX", false)] // default: "es-MX"
        public string LanguageStr
        {
            get => _languageStr;
            set => _languageStr = value;
        }
        /// <summary>
        /// The JsonEditableProperty marker makes GetSerializablePropertyData skip this property, so
        /// copying between instances never transfers it. It is rebuilt from LanguageStr instead.
        /// </summary>
        [JsonEditableProperty]
        public CultureInfo Language
        {
            get => _language;
            set => SetProperty(ref _language, value);
        }


        [JsonProperty(_testerGroupPath)]
        public TesterSettings TesterSettings
        {
            get => _testerSettings;
            set => SetProperty(ref _testerSettings, value);
        }

        [JsonProperty(_themeGroupPath)]
        public ThemeSettings ThemeSettings
        {
            get => _themeSettings;
            set => SetProperty(ref _themeSettings, value);
        }

        [JsonProperty(_appSessionGroupPath)]
        public SessionSettings SessionSettings
        {
            get => _sessionSettings;
            set => SetProperty(ref _sessionSettings, value);
        }

        [JsonProperty(_modelParamsPathNodePath)]
        public string ModelParametersPath
        {
            get => _modelParametersPath;
            set => SetProperty(ref _modelParametersPath, value);
        }

        [JsonProperty(_printerGroupPath)]
        public PrinterSettings PrinterSettings
        {
            get => _printerSettings;
            set => SetProperty(ref _printerSettings, value);
        }

        [JsonProperty(_httpQueryGroupPath)]
        public HttpQuerySettings HttpQuerySettings
        {
            get => _httpQuerySettings;
            set => SetProperty(ref _httpQuerySettings, value);
        }


        [JsonProperty(_dataServerGroupPath)]
        public DataServerSettings DataServerSettings
        {
            get => _dataServerSettings;
            set => SetProperty(ref _dataServerSettings, value);
        }

        /// <summary>
        /// Settings for TestExecutive Panel.
        /// </summary>
        [JsonProperty($"{_testExecGroupPath}.panelExecution")]
        public JToken PanelExecution
        {
            get => _panelExecution;
            set => _panelExecution = value;
        }


        [JsonProperty(_testExecBarcodeGroupPath)]
        public BarcodeSettings BarcodeSettings
        {
            get => _barcodeSettings;
            set => SetProperty(ref _barcodeSettings, value);
        }

        [JsonProperty(_visionGroupPath)]
        public VisionSettings VisionSettings
        {
            get => _visionSettings;
            set => SetProperty(ref _visionSettings, value);
        }


        [JsonProperty(_cliGroupKey)]
        public Dictionary<string, CLIsettings> CliSettingsDic
        {
            get => _cliSettingsDic;
            set => SetProperty(ref _cliSettingsDic, value);
        }

        [JsonProperty(_accessZonesGroupPath)]
        public Dictionary<string, AccessZoneSettings> AccessZonesSettings 
        {
            get => _accessZonesSettings;
            set => SetProperty(ref _accessZonesSettings, value);
        }

        [JsonProperty(_testRunPrintModeNodePath)]
        [JsonDefaultValue(TestRunPrintMode.AlwaysPrint, false)]
        public TestRunPrintMode TestRunPrintMode
        {
            get => _testRunMode;
            set => SetProperty(ref _testRunMode, value);
        }

        [JsonProperty(_scriptEditorNodePath)]
        [JsonDefaultValue("C:\\Program Files\\galmeZa\\ScriptEditor\\ScriptEditor.exe", false)]
        public string ScriptEditorPath
        {
            get => _scriptEditorPath;
            set => SetProperty(ref _scriptEditorPath, value);
        }

        [JsonProperty(_testRunExplorerNodePath)]
        [JsonDefaultValue("C:\\Program Files\\galmeZa\\Explorer\\TestExecutive.Explorer.exe", false)]
        public string TestRunExplorerPath
        {
            get => _testRunExplorerPath;
            set => SetProperty(ref _testRunExplorerPath, value);
        }

        [JsonProperty(_visionEditorNodePath)]
        [JsonDefaultValue(null, false)]
        public string VisionEditorPath
        {
            get => _visionEditorPath;
            set => SetProperty(ref _visionEditorPath, value);
        }


        [JsonProperty(_isExpandedDataNodePath)]
        [JsonDefaultValue(false,false)]
        public bool KeepIsExpandedData
        { 
            get => _keepIsExpandedData;
            set => SetProperty(ref _keepIsExpandedData,value); 
        }

        [JsonProperty(_resultsBackupSettingsNodePath)]
        public ResultsBackupSettings ResultsBackupSettings
        {
            get => _resultsBackupSettings;
            set => SetProperty(ref _resultsBackupSettings, value);
        }

        [JsonProperty(_accessibilitySettingsNodePath)]
        public AccessibilitySettings AccessibilitySettings 
        {
            get => _accessibilitySettings;
            set => SetProperty(ref _accessibilitySettings, value);
        }

        /// <summary>
        /// The constructor leaves every field unset; values arrive from JSON or from
        /// SetSerializableInstanceProperties.
        /// </summary>
        public SerializableBaseSettings()
        {
        }

        /// <summary>
        /// The record's own language runs first, then nested objects. The two steps don't depend on
        /// each other's results.
        /// </summary>
        public void UpdateEditableData()
        {
            UpdateOwnEditableProperties();
            UpdateInnerEditableData();
        }
        private void UpdateOwnEditableProperties()
        {
            // For example, "es-MX" yields the Spanish (Mexico) culture. An unrecognised tag makes
            // GetCultureInfo throw CultureNotFoundException, and a null string throws
            // ArgumentNullException.
            Language = CultureInfo.GetCultureInfo(LanguageStr);
        }
        private void UpdateInnerEditableData()
        {
            // The type argument is fixed to SerializableBaseSettings, so only properties declared
            // on or inherited by this type are visited, even when the instance is a derived
            // record.
            foreach (IEditableSettingDescriptor editableData in GetEditableSettingsProperties<SerializableBaseSettings>())
            {
                // A nested settings property that is still null is skipped.
                editableData?.UpdateEditableData();
            }
        }

        public void UpdateSerializableData()
        {
            UpdateOwnSerializableData();
            UpdateInnerSerializableData();
        }
        private void UpdateOwnSerializableData()
        {
            // This is the inverse of UpdateOwnEditableProperties: the "es-MX" culture gives back
            // "es-MX". If Language was never set, this line throws NullReferenceException.
            LanguageStr = Language.IetfLanguageTag;
        }
        private void UpdateInnerSerializableData()
        {
            // This uses the same property set as UpdateInnerEditableData, so each nested object
            // gets both directions of conversion.
            foreach (IEditableSettingDescriptor editableData in GetEditableSettingsProperties<SerializableBaseSettings>())
            {
                editableData?.UpdateSerializableData();
            }
        }

        /// <summary>
        /// Every public writable property without JsonEditableProperty is copied, which includes
        /// LanguageStr but not Language. Call UpdateEditableData afterwards to rebuild the culture.
        /// </summary>
        protected void SetSerializableInstanceProperties(SerializableBaseSettings readSettings)
        {
            if (readSettings == null)
            {
                // A null source is rejected before any property is changed, so the instance is
                // never left partly overwritten.
                throw new ArgumentNullException(nameof(readSettings));
            }
            foreach (System.Reflection.PropertyInfo data in GetSerializablePropertyData<SerializableBaseSettings>())
            {
                // Values are copied by reference, so after this the nested settings objects and
                // dictionaries are shared with readSettings rather than duplicated.
                data.SetValue(this, data.GetValue(readSettings));
            }
        }

        protected IEnumerable<IEditableSettingDescriptor> GetEditableSettingsProperties<T>()
        {
            // Selection goes by each property's declared type, so a value typed more loosely than
            // IEditableSettingDescriptor is not found. Null property values pass through the Cast
            // as nulls, which is why callers use the null-conditional call.
            return GetAllPropertyData<T>()
                .Where(
                    d => d.PropertyType.IsAssignableTo(typeof(IEditableSettingDescriptor))
                )
                .Select(
                    propInfo =>
                    {
                        // The value comes from this instance, not from any other object.
                        return propInfo.GetValue(this);
                    }
                )
                .Cast<IEditableSettingDescriptor>(); 
        }
        /// <summary>
        /// This yields the properties that hold persisted data: every writable public property
        /// except those marked as editable-only.
        /// </summary>
        protected static IEnumerable<System.Reflection.PropertyInfo> GetSerializablePropertyData<T>()
        {
            return GetAllPropertyData<T>()
                .Where(
                    propInfo => !Attribute.IsDefined(propInfo, typeof(JsonEditablePropertyAttribute))
                ); 
        }
        protected static IEnumerable<System.Reflection.PropertyInfo> GetAllPropertyData<T>()
        {
            // GetProperties() with no arguments returns only public properties, so the protected
            // EqualityContract is never included. CanWrite keeps only properties with a setter of
            // any accessibility.
            return typeof(T).GetProperties()
                .Where(
                    propInfo => propInfo.CanWrite
                ); 
        }
    }
