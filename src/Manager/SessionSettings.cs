using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.Settings.Serialization;
using GALMEZA.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog.Events;
using System.Text;

namespace GALMEZA.Settings.Manager;

/// <summary>
/// Represents the session settings for the application.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record SessionSettings : BindableRecordBase
{
    private int? _sequenceModelId;
    /// <summary>
    /// These are constants because default parameter values must be compile-time constants. The
    /// public static readonly fields expose the same values.
    /// </summary>
    private const LogEventLevel _defaultLogMinLevel = LogEventLevel.Information;
    private const bool _defaultSideBarExpanded = true;
    public static readonly LogEventLevel DefaultLogMinLevel = _defaultLogMinLevel;
    public static readonly bool DefaultSideBarExpanded = _defaultSideBarExpanded;

    /// <summary>Gets or sets the sequence model unique identifier.</summary>
    public int? SequenceModelId
    {
        get => _sequenceModelId;
        set => SetProperty(ref _sequenceModelId, value);
    }

    private int? _lastUserId;
    /// <summary>Gets or sets the last logged user unique identifier.</summary>
    public int? LastUserId
    {
        get => _lastUserId;
        set => SetProperty(ref _lastUserId, value);
    }

    private LogEventLevel _logMinLevel;
    /// <summary>Gets or sets the log event level.</summary>
    public LogEventLevel LogMinLevel
    {
        get => _logMinLevel;
        set => SetProperty(ref _logMinLevel, value);
    }

    private bool _sideBarExpanded;
    /// <summary>Gets or sets whether the application side-bar is expanded.</summary>
    public bool SideBarExpanded
    {
        get => _sideBarExpanded;
        set => SetProperty(ref _sideBarExpanded, value);
    }

    /// <summary>Initializes a new instance of the session settings class with default values.</summary>
    public SessionSettings()
    {
        // A null user or model id means none has been stored yet.
        LastUserId = null;
        SequenceModelId = null;
        LogMinLevel = _defaultLogMinLevel;
        SideBarExpanded = _defaultSideBarExpanded;
    }

    /// <summary>Initializes a new instance of the <see cref="SessionSettings"/> record.</summary>
    /// <param name="lastUserId">Last logged user unique identifier value.</param>
    /// <param name="sequenceModelId">Sequence model unique identifier.</param>
    /// <param name="logMinLevel">Minimum log level.</param>
    /// <param name="sideBarExpanded">Whether the application side-bar is expanded.</param>
    public SessionSettings(int? lastUserId = default, int? sequenceModelId = default,
        LogEventLevel logMinLevel = _defaultLogMinLevel, bool sideBarExpanded = _defaultSideBarExpanded)
    {
        // `new SessionSettings()` binds to the parameterless constructor, so this one runs only
        // when at least one argument is passed. Omitted arguments take the same defaults as that
        // constructor.
        LastUserId = lastUserId;
        SequenceModelId = sequenceModelId;
        LogMinLevel = logMinLevel;
        SideBarExpanded = sideBarExpanded;
    }

    /// <summary>Returns a string representation of the session settings.</summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SessionSettings");
        builder.Append(" { ");

        if (PrintMembers(builder))
            builder.Append(' ');

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>Builds the property summary for the current instance.</summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append(nameof(SequenceModelId));
        builder.Append(" = ");
        // A null id prints as an empty value, giving "SequenceModelId = ".
        builder.Append(SequenceModelId.ToString());

        builder.Append(", ");
        builder.Append(nameof(LastUserId));
        builder.Append(" = ");
        builder.Append(LastUserId.ToString());

        builder.Append(", ");
        builder.Append(nameof(LogMinLevel));
        builder.Append(" = ");
        builder.Append(LogMinLevel.ToString());

        builder.Append(", ");
        builder.Append(nameof(SideBarExpanded));
        builder.Append(" = ");
        builder.Append(SideBarExpanded.ToString());

        return true;
    }
}
