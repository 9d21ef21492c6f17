/*
 * Describes a vision setup as a bindable record holding a base path, a nest count and a history
 * folder, each set through SetProperty. Two JSON keys differ from their property names.
 * HistoryPath falls back to a fixed folder, both in JSON through JsonDefaultValue and in the
 * parameterless constructor. Serialization runs through the JsonAdvConverter named on the type.
 */
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using GALMEZA.MVVM;
using Newtonsoft.Json;
using System.Text;

namespace GALMEZA.Settings.Manager;

[JsonConverter(typeof(JsonAdvConverter))]
public record VisionSettings : BindableRecordBase
{
    #region Members

    private const string _historyPathDefaultValue = @"C:\galmeZa\VisionHistory\";

    private string _basePath;

    /// <summary>
    /// Uses the JSON key "Path", so renaming the property keeps existing files readable, but
    /// changing this key does not.
    /// </summary>
    [JsonProperty("Path")]
    public string BasePath
    {
        get => _basePath;
        set => SetProperty(ref _basePath, value);
    }

    private int _nestCount;

    /// <summary>
    /// Read and written under the JSON key "Nests".
    /// </summary>
    [JsonProperty("Nests")]
    public int NestCount
    {
        get => _nestCount;
        set => SetProperty(ref _nestCount, value);
    }

    private string _historyPath;

    [JsonDefaultValue(_historyPathDefaultValue)]
    public string HistoryPath
    {
        get => _historyPath;
        set => SetProperty(ref _historyPath, value);
    }
    #endregion Members

    public VisionSettings(string basePath, int nestCount, string historyPath)
    {
        BasePath = basePath;
        NestCount = nestCount;
        HistoryPath = historyPath;
    }

    #region Overrides

    /// <summary>Deconstructs this instance into its members.</summary>
    /// <returns>Returns the individual member variables.</returns>
    public void Deconstruct(out string basePath, out int nestCount, out string historyPath)
    {
        basePath = BasePath;
        nestCount = NestCount;
        historyPath = HistoryPath;
    }

    /// <summary>Returns a string representation of current settings.</summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(VisionSettings));
        builder.Append(" { ");

        if (PrintMembers(builder))
            builder.Append(' ');

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>Represents the present state while overriding the toString resource.</summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");

        // A null BasePath or HistoryPath appends nothing, so a new VisionSettings() prints
        // BasePath = , NestCount = 0, followed by the history folder.
        builder.Append(nameof(BasePath));
        builder.Append(" = ");
        builder.Append(BasePath);

        builder.Append(", ");
        builder.Append(nameof(NestCount));
        builder.Append(" = ");
        builder.Append(NestCount.ToString());

        builder.Append(", ");
        builder.Append(nameof(HistoryPath));
        builder.Append(" = ");
        builder.Append(HistoryPath);

        return true;
    }

    /// <summary>
    /// Only HistoryPath gets a value here; BasePath stays null and NestCount stays 0 until they are
    /// assigned.
    /// </summary>
    public VisionSettings() 
    {
        HistoryPath = _historyPathDefaultValue;
    }

    #endregion
}
