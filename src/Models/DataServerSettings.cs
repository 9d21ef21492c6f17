using GALMEZA.MVVM;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;


namespace GALMEZA.Settings.Models;

/// <summary>
/// A record containing properties relating to the API connections and report handling of galmeZa.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record class DataServerSettings : BindableRecordBase
{
	/// <summary>
	/// No JSON defaults are declared in this record.
	/// </summary>
	private string _ip;
	public string Ip
	{
		get => _ip;
		set => SetProperty(ref _ip, value);
	}

	private bool _report;
	public bool Report
	{
		get => _report;
		set => SetProperty(ref _report, value);
	}

	private bool _queryScrapUnits;
	public bool QueryScrapUnits
	{
		get => _queryScrapUnits;
		set => SetProperty(ref _queryScrapUnits, value);
	}

	public DataServerSettings(string ip, bool report, bool queryScrapUnits)
	{
		Ip = ip;
		Report = report;
		QueryScrapUnits = queryScrapUnits;
	}

	/// <summary>
	/// Leaves Ip null and both flags false until they are set.
	/// </summary>
	public DataServerSettings() { }
}
