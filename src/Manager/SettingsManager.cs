using GALMEZA.CommonModels;
using GALMEZA.Settings.Interfaces;
using GALMEZA.Settings.Models;
using GALMEZA.Settings.Serialization;
using GALMEZA.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace GALMEZA.Settings.Manager;

/// <summary>
/// Provides functionality for loading, managing, and persisting application JSON settings.
/// </summary>
public record SettingsManager : SerializableBaseSettings
{
    /// <summary>
    /// Assigned only by Load, after the path passes validation. Reload and Save both read from it.
    /// </summary>
    private string _filepath;
    private readonly static object _lock = new();
    private const string _fileExpFormat = ".json";
    private static SettingsManager _instance;

    // Formatting constants.
    private const int _styleIndentationLevel = 4;
    private const Formatting _styleFormatting = Formatting.Indented;

    // Global serializer and converter dictionary for customized formatting.
    private static JsonSerializer _globalSerializer;
    private static ICollection<JsonConverter> _converters;

    /// <summary>Gets the count of registered setting managers.</summary>
    public int RegisteredManagersCount => RegisteredManagers.Count;

    /// <summary>Collection of registered managers for handling settings updates.</summary>
    protected HashSet<IRegistrableSettingManager> RegisteredManagers { get; set; }

    /// <summary>Raw JSON content holder used for preserving non-managed settings.</summary>
    protected JObject RawContentObj { get; set; }

    /// <summary>Gets the thread-safe singleton instance of SettingsManager.</summary>
    public static SettingsManager Instance
    {
        // Double-checked locking. The outer test skips the lock once the instance exists. The
        // inner test stops two threads that both saw null from each building an instance.
        get
        {
            if (_instance == null)
                lock (_lock)
                    if (_instance == null)
                        _instance = new SettingsManager();

            return _instance;
        }
    }

    /// <summary>Indicates whether the settings manager is initialized with a valid file path.</summary>
    [JsonIgnore]
    public bool IsInitialized { get; private set; }

    // Private constructor to ensure a singleton instance is created only through the Instance property.
    private SettingsManager()
    {
        // Initialize global serializer and converters.
        InitializeFormattingData();
        RegisteredManagers = [];

        // Stays false until Load accepts a path. Reload and Save throw while it is false.
        IsInitialized = false;
    }

    // Initializes serialization settings, converters for enums, and the global JsonSerializer.
    private static void InitializeFormattingData()
    {
        // Enums are written by their declared names, not camel-cased. The true flag still lets
        // integer enum values in the file be read.
        _converters = [new StringEnumConverter(new DefaultNamingStrategy(), true)];

        // Null properties are left out of the output, and property names are written camel-cased.
        // For example, SessionSettings is written as "sessionSettings".
        _globalSerializer = new JsonSerializer
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        foreach (var converter in _converters)
            _globalSerializer.Converters.Add(converter);
    }

    /// <summary>Gets the last loaded sequence model ID from session settings, or null if none exists.</summary>
    /// <returns>The last loaded sequence model ID, or null.</returns>
    public int? GetLastLoadedModelId()
    {
        // Reading never creates session settings. It returns null when the file had none.
        return SessionSettings?.SequenceModelId;
    }

    /// <summary>Sets the last loaded sequence model ID in the session settings.</summary>
    /// <param name="lastModelId">The model ID to set.</param>
    public void SetLastLoadedModelId(int lastModelId)
    {
        // The first setter to run creates the session settings, with every other field at its
        // constructor default.
        if (SessionSettings is null)
            SessionSettings = new SessionSettings(sequenceModelId: lastModelId);
        else
            SessionSettings.SequenceModelId = lastModelId;
    }

    /// <summary>Gets the last logged user ID from session settings, or null if none exists.</summary>
    /// <returns>The last logged user ID, or null.</returns>
    public int? GetLastLoggedUserId()
    {
        return SessionSettings?.LastUserId;
    }

    /// <summary>Sets the last logged user ID in the session settings.</summary>
    /// <param name="lastUserId">The user ID to set.</param>
    public void SetLastLoggedUserId(int lastUserId)
    {
        if (SessionSettings is null)
            SessionSettings = new SessionSettings(lastUserId: lastUserId);
        else
            SessionSettings.LastUserId = lastUserId;
    }

    /// <summary>Gets the minimum log level from session settings.</summary>
    /// <returns>The current minimum log level.</returns>
    public Serilog.Events.LogEventLevel GetMinLogLevel()
    {
        // When the property is null, SessionSettings here names the type. Its static default is
        // returned, and no instance is created or stored.
        return SessionSettings is null ? SessionSettings.DefaultLogMinLevel : SessionSettings.LogMinLevel;
    }

    /// <summary>Sets the minimum log level in the session settings.</summary>
    /// <param name="logEventLevel">The log level to set.</param>
    public void SetMinLogLevel(Serilog.Events.LogEventLevel logEventLevel)
    {
        if (SessionSettings is null)
            SessionSettings = new SessionSettings(logMinLevel: logEventLevel);
        else
            SessionSettings.LogMinLevel = logEventLevel;
    }

    /// <summary>Gets the application sidebar expanded state from session settings.</summary>
    /// <returns>True if expanded, otherwise false.</returns>
    public bool GetAppSideBarExpanded()
    {
        // As with the log level, a missing instance yields the static default and stores nothing.
        return SessionSettings is null ? SessionSettings.DefaultSideBarExpanded : SessionSettings.SideBarExpanded;
    }

    /// <summary>Sets the application sidebar expanded state in the session settings.</summary>
    /// <param name="sideBarExpanded">The sidebar expanded state to set.</param>
    public void SetAppSideBarExpanded(bool sideBarExpanded)
    {
        if (SessionSettings is null)
            SessionSettings = new SessionSettings(sideBarExpanded: sideBarExpanded);
        else
            SessionSettings.SideBarExpanded = sideBarExpanded;
    }

    /// <summary>Gets a node by name from the settings JSON. Falling back to alternative casing if needed.</summary>
    /// <typeparam name="T">The expected type of the node.</typeparam>
    /// <param name="nodeName">The name of the JSON node.</param>
    /// <returns>The node deserialized as type T, or the type’s default if not found.</returns>
    public T GetNode<T>(string nodeName)
    {
        // Load must have run first, because RawContentObj is assigned only by Reload and
        // SaveToFile.
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        // Try to get the node with required format.
        JToken value = RawContentObj[nodeName];
        if (value is not null)
            return value.ToObject<T>(_globalSerializer);

        // Try getting the node with the opposite first char case.
        string oppFirstCharCase = GetFirstCharOpositeCaseString(nodeName);

        // The file may hold either casing. For example, "testerSettings" is also found as
        // "TesterSettings".
        value = RawContentObj[oppFirstCharCase];
        if (value is not null)
            return value.ToObject<T>(_globalSerializer);

        // Neither casing exists, so a default T is added under the name exactly as passed. The
        // next Save then writes it out.
        return ReturnDefaultObject<T>(nodeName);
    }

    // Returns a copy of the name only with the first char in the upper-case if it is lower or otherwise.
    private static string GetFirstCharOpositeCaseString(string nodeName)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        char firstChar = nodeName[0];
        // Non-letters have no case. For "_x" the result equals the input, so the second lookup
        // repeats the first.
        char newFirstChar = char.IsLower(firstChar) ? char.ToUpper(firstChar) : char.ToLower(firstChar);

        // Capitalize the first character and concatenate with the remaining substring
        return $"{newFirstChar}{nodeName[1..]}";
    }

    // Returns a copy of the name only with the first char in the upper-case if it is lower, otherwise itself.
    private static string GetFirstCharUpperCaseString(string nodeName)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        char firstChar = nodeName[0];

        if (!char.IsLower(firstChar)) // already upper or not a letter
            return nodeName;

        // Capitalize the first character and concatenate with the remaining substring
        return $"{char.ToUpper(firstChar)}{nodeName[1..]}";
    }

    // Returns a copy of the name only with the first char in the lower-case if it is upper, otherwise itself.
    private static string GetFirstCharLowerCaseString(string nodeName)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        char firstChar = nodeName[0];

        if (!char.IsUpper(firstChar)) // already lower or not a letter
            return nodeName;

        // Lower the first character and concatenate with the remaining substring
        return $"{char.ToLower(firstChar)}{nodeName[1..]}";
    }

    // Adds a new node with a default instantiated object of generic type T.
    private T ReturnDefaultObject<T>(string nodeName)
    {
        // T is built by deserializing an empty object, so a class comes back as an instance with
        // its constructor defaults, not null.
        T @default = new JObject().ToObject<T>(_globalSerializer);
        // The stored node is serialized from that same instance, so the file gets the values the
        // caller receives.
        RawContentObj.Add(nodeName, JObject.FromObject(@default, _globalSerializer));
        return @default;
    }

    /// <summary>Gets a JSON node or returns the default value if not found.</summary>
    /// <typeparam name="T">The type of the node.</typeparam>
    /// <param name="nodeName">Node name.</param>
    /// <param name="defaultValue">Default value if missing.</param>
    /// <returns>The node or default.</returns>
    public T GetNodeOrDefault<T>(string nodeName, T defaultValue = default)
    {
        // This looks up the exact key only. Unlike GetNode, there is no case fallback and nothing
        // is added when the key is missing.
        JToken value = RawContentObj[nodeName];
        return value == null ? defaultValue : value.ToObject<T>(_globalSerializer);
    }

    /// <summary>Sets or replaces a node in the settings under the given key.</summary>
    /// <typeparam name="T">Value type.</typeparam>
    /// <param name="nodeName">The JSON key.</param>
    /// <param name="newValue">The new value.</param>
    public void SetNode<T>(string nodeName, T newValue)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        // Remove one (probably upper-case) and assign the other (probably lower-case) to prevent duplicate nodes.
        RemoveFirstCharUpperCase(nodeName);
        // The key is written with a lower first char to match the camel-cased names the serializer
        // produces. For example, "Tester" removes "Tester" and writes "tester".
        RawContentObj[GetFirstCharLowerCaseString(nodeName)] = JToken.FromObject(newValue, _globalSerializer);
    }

    // tries to remove a node if present with first char in the upper-case. Fails silently if not present.
    private void RemoveFirstCharUpperCase(string nodeName)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
            throw new ArgumentException($"'{nameof(nodeName)}' cannot be null or whitespace.", nameof(nodeName));

        // For "tester" this looks for "Tester". A name that is already upper-case looks for
        // itself.
        string modifiedNodeStr = GetFirstCharUpperCaseString(nodeName);

        // Node with first char upper not present, nothing to do.
        if (!RawContentObj.ContainsKey(modifiedNodeStr))
            return;

        // Remove found node.
        RawContentObj.Remove(modifiedNodeStr);
    }

    /// <summary>Registers a manager to be notified during save operations.</summary>
    /// <param name="manager">The manager to register.</param>
    public void Register(IRegistrableSettingManager manager)
    {
        if (manager is null)
            throw new ArgumentNullException(nameof(manager));

        // RegisteredManagers is a HashSet, so registering the same manager again leaves a single
        // entry.
        RegisteredManagers.Add(manager);
    }

    /// <summary>Clears all registered managers.</summary>
    public void ClearRegisteredManagers()
    {
        RegisteredManagers.Clear();
    }

    /// <summary>Deregisters a previously registered manager.</summary>
    /// <param name="manager">The manager to deregister.</param>
    public void Deregister(IRegistrableSettingManager manager)
    {
        if (manager is null)
            throw new ArgumentNullException(nameof(manager));

        // Removing a manager that was never registered does nothing.
        RegisteredManagers.Remove(manager);
    }

    /// <summary>Loads and initializes settings from the specified file path.</summary>
    /// <param name="path">Path to the JSON settings file.</param>
    public void Load(string path)
    {
        // Validation runs before any state changes, so a rejected path leaves the previous path
        // and state in place.
        FilePathUtilities.ValidateFilepath(path, _fileExpFormat);

        _filepath = path;
        // This is set before Reload so that Reload's guard passes. If reading the file then fails,
        // IsInitialized goes back to false, so Save and Reload throw until a Load succeeds.
        IsInitialized = true;

        try
        {
            Reload();
        }
        catch
        {
            IsInitialized = false;
            throw;
        }
    }

    /// <summary>Reloads the settings content from the previously loaded file path.</summary>
    public void Reload()
    {
        if (!IsInitialized)
            throw new InvalidOperationException("File path is not initialized.");

        // Read from file and cache raw contents.
        RawContentObj = JObject.Parse(File.ReadAllText(_filepath));

        // Deserialize managed settings and set this state to it.
        SetSerializableInstanceProperties(RawContentObj.ToObject<SerializableBaseSettings>(_globalSerializer));
        // This runs after the managed properties are replaced, so it works from the freshly read
        // values.
        UpdateEditableData();

        // Registered managers reload only after this manager's own state is current.
        ReloadRegisteredManagers();
    }

    // Reloads all still-registered managers.
    private void ReloadRegisteredManagers()
    {
        // Each manager is handled on its own. A failure is logged, the loop continues with the
        // rest, and Reload does not throw for it.
        foreach (var item in RegisteredManagers)
        {
            try
            {
                // Try reloading all the still-registered managers.
                // If a manager doesn't support reload, this will throw an exception and
                // be caught by the inner catch block.

                if (!item.IsInitialized)
                {
                    // Log that this manager's settings couldn't to be reloaded.
                    Log.Warning("Skipping registered manager of type '{ManagerType}' reloading " +
                        "since it is not initialized yet.", item.GetType().Name);
                    continue;
                }

                item.Reload();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not reload registered manager.");
            }
        }
    }

    /// <summary>Saves settings to file, optionally saving registered managers as well.</summary>
    /// <param name="saveRegisteredManagers">Whether to save all registered managers.</param>
    public void Save(bool saveRegisteredManagers)
    {
        if (!IsInitialized)
            throw new InvalidOperationException("File path is not initialized.");

        // The serializable properties are brought up to date before they are merged into the file
        // content.
        UpdateSerializableData();

        // Save settings.
        SaveToFile(_filepath);

        // Registered managers are saved only after this file is written. If that write throws,
        // none of them are saved.
        if (saveRegisteredManagers)
            SaveRegisteredManagers();
    }

    // Saves all registered managers to their underlying files, and raising their notification events.
    private void SaveRegisteredManagers()
    {
        // Saving uses the same isolation as reloading: a failing manager is logged and the others
        // are still saved.
        foreach (var item in RegisteredManagers)
        {
            try
            {
                if (!item.IsInitialized)
                {
                    // Log that this manager's settings couldn't to be reloaded.
                    Log.Warning("Skipping registered manager of type '{ManagerType}' save " +
                        "since it is not initialized yet.", item.GetType().Name);
                    continue;
                }

                item.SaveAndReload();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not save changes for registered manager.");
            }
        }
    }

    // Final step updating the *.json file. At this step the serializable settings data should be already up-to-date.
    private void SaveToFile(string filepath)
    {
        if (string.IsNullOrWhiteSpace(filepath))
            throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));

        // We'll merge the updated serializable settings into a copy of the raw original content cache...
        JToken serializableData = JToken.FromObject(Instance, _globalSerializer);
        // Merging into a clone leaves RawContentObj unchanged if anything below throws.
        // RawContentObj is replaced only after the write.
        JObject mergedContent = (JObject)RawContentObj.DeepClone();
        // Managed values overwrite matching keys, and keys this type does not manage are kept.
        // Nulls are omitted when serializing, so a managed property set to null keeps its old
        // value from the file. Arrays are combined by union, so items already in the file stay
        // alongside the new ones.
        mergedContent.Merge(serializableData, new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Union
        });

        // ...and then save that back into the 'app-testExecutive.panelExecution' node.
        PanelSettings.MergeForSave(mergedContent, serializableData);

        using StreamWriter sw = File.CreateText(filepath);

        using JsonTextWriter writer = new(sw)
        {
            Formatting = _styleFormatting,
            Indentation = _styleIndentationLevel
        };

        // The merged JObject is written as is. The writer's formatting and indentation of four
        // control the layout.
        _globalSerializer.Serialize(writer, mergedContent);
        writer.Flush();

        // Update raw object to the latest state.
        RawContentObj = mergedContent;

        // Update derived panel-execution cache node to be the current state.
        PanelExecution = mergedContent.SelectToken(PanelSettings.ExecutionPath)?.DeepClone();

        // This is refreshed only when barcode settings exist. The deep clones keep the cached
        // nodes separate from RawContentObj, and a missing path yields null.
        if (BarcodeSettings is not null)
        {
            BarcodeSettings.PanelScanSettings = mergedContent
                .SelectToken(PanelSettings.ScanPath)?.DeepClone();
        }
    }

    /// <summary>Gets a string representation of the settings manager instance.</summary>
    /// <returns>A string describing the current settings manager state.</returns>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SettingsManager");
        builder.Append(" { ");

        // PrintMembers here always returns true, so a space always follows the members.
        if (PrintMembers(builder))
            builder.Append(' ');

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>Appends the internal string representation of the settings manager's key properties to the target <see cref="StringBuilder"/>.</summary>
    /// <param name="builder">The <see cref="StringBuilder"/> to append member info into.</param>
    /// <returns>True if any members were printed (requiring comma separation), otherwise false.</returns>
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma is added only when the base printed something, so there is no leading
        // separator.
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append(nameof(RegisteredManagersCount));
        builder.Append(" = ");
        builder.Append(RegisteredManagersCount.ToString());

        builder.Append(", ");
        builder.Append(nameof(IsInitialized));
        builder.Append(" = ");
        builder.Append(IsInitialized.ToString());

        return true;
    }
}
