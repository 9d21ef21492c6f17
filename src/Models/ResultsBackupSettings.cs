/*
 * Holds whether periodic result backups run, the folder they go to and how many months apart they
 * are, as a bindable record serialized by JsonAdvConverter. The constants back both the JSON
 * defaults and the parameterless constructor.
 */
using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;


namespace GALMEZA.Settings.Models;

/// <summary>
/// A record containing settings relating to the periodic backup of results.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record class ResultsBackupSettings : BindableRecordBase
{
	private const bool _enabledDefaultValue = false;
	/// <summary>
	/// The backslashes are escaped, so the value is a Windows path ending in a separator.
	/// </summary>
	private const string _pathDefaultValue = "S:\\galmeZa\\Backups\\";
	private const int _monthIntervalDefaultValue = 1;

	private bool _enablePeriodicResultBackup;
	[JsonDefaultValue(_enabledDefaultValue)]
	public bool Enabled
	{
		get => _enablePeriodicResultBackup;
		set => SetProperty(ref _enablePeriodicResultBackup, value);
	}

	private string _path;
	[JsonDefaultValue(_pathDefaultValue)]
	public string Path
	{
		get => _path;
		set => SetProperty(ref _path, value);
	}

	private int _monthInterval;
	[JsonDefaultValue(_monthIntervalDefaultValue)]
	public int MonthInterval
	{
		get => _monthInterval;
		set => SetProperty(ref _monthInterval, value);
	}

	public ResultsBackupSettings(bool enabled, string path, int monthInterval)
	{
		Enabled = enabled;
		Path = path;
		MonthInterval = monthInterval;
	}

	/// <summary>
	/// Lets callers unpack the values in constructor order, e.g. var (enabled, path, months) =
	/// settings. A record only generates Deconstruct for a primary constructor, and this type
	/// declares none.
	/// </summary>
	public void Deconstruct(out bool enabled, out string path, out int monthInterval)
	{
		enabled = Enabled;
		path = Path;
		monthInterval = MonthInterval;
	}

	public ResultsBackupSettings()
	{
		Enabled = _enabledDefaultValue;
		Path = _pathDefaultValue;
		MonthInterval = _monthIntervalDefaultValue;
	}
}
