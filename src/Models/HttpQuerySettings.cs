/*
 * Stores the HTTP query address and the barcode-query switch as a bindable record. Each setter
 * goes through SetProperty, and JSON goes through JsonAdvConverter.
 */
using GALMEZA.MVVM;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;


namespace GALMEZA.Settings.Models;

/// <summary>
/// A record containing settings relating to the HTTP queries of galmeZa.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record class HttpQuerySettings : BindableRecordBase
{
	private string _ip;
	public string Ip
	{
		get => _ip;
		set => SetProperty(ref _ip, value);
	}

	private bool _queryBarcodes;
	/// <summary>
	/// Serialized under the key "barcodes" instead of the property name.
	/// </summary>
	[JsonProperty("barcodes")]
	public bool QueryBarcodes
	{
		get => _queryBarcodes;
		set => SetProperty(ref _queryBarcodes, value);
	}

	public HttpQuerySettings(string ip, bool queryBarcodes)
	{
		Ip = ip;
		QueryBarcodes = queryBarcodes;
	}

	public HttpQuerySettings() { }
}
