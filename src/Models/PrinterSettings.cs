/*
 * Stores the font, margins, paper size and error-node printing options as a bindable record
 * serialized by JsonAdvConverter. One set of private constants feeds both the JsonDefaultValue
 * attributes and the parameterless constructor, so a new instance matches the declared JSON
 * defaults.
 */
using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;


namespace GALMEZA.Settings.Models;

/// <summary>
/// A record containing settings relating to the printing of galmeZa tests and results.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record class PrinterSettings : BindableRecordBase
{
	/// <summary>
	/// Constants are used here because attribute arguments must be compile-time constants; editing
	/// one changes both the attribute default and the constructor default.
	/// </summary>
	private const string _defaultFontFamily = "Arial";
	private const int _defaultFontSize = 14;
	/// <summary>
	/// Margins are held as one comma-separated string of four values and are not parsed in this
	/// class.
	/// </summary>
	private const string _defaultMargins = "0,0,0,0";
	private const double _defaultPaperWidth = 8.5;
	private const double _defaultPaperHeight = 11.0;
	private const bool _defaultPrintErrorNode = false;

	private string _font;
	[JsonDefaultValue(_defaultFontFamily)]
	public string Font
	{
		get => _font;
		set => SetProperty(ref _font, value);
	}

	private int _fontSize;
	[JsonDefaultValue(_defaultFontSize)]
	public int FontSize
	{
		get => _fontSize;
		set => SetProperty(ref _fontSize, value);
	}

	private string _margins;
	[JsonDefaultValue(_defaultMargins)]
	public string Margins
	{
		get => _margins;
		set => SetProperty(ref _margins, value);
	}

	private double _paperWidth;
	[JsonDefaultValue(_defaultPaperWidth)]
	public double PaperWidth
	{
		get => _paperWidth;
		set => SetProperty(ref _paperWidth, value);
	}

	private double _paperHeight;
	[JsonDefaultValue(_defaultPaperHeight)]
	public double PaperHeight
	{
		get => _paperHeight;
		set => SetProperty(ref _paperHeight, value);
	}

	private bool _printErrorNode;
	[JsonDefaultValue(_defaultPrintErrorNode)]
	public bool PrintErrorNode
	{
		get => _printErrorNode;
		set => SetProperty(ref _printErrorNode, value);
	}

	/// <summary>
	/// Sets every property through its setter, so each one raises a change notification;
	/// printErrorNode is the only optional argument and defaults to false.
	/// </summary>
	public PrinterSettings(string font, int fontSize, string margins, double paperWidth, double paperHeight, bool printErrorNode = false)
	{
		Font = font;
		FontSize = fontSize;
		Margins = margins;
		PaperWidth = paperWidth;
		PaperHeight = paperHeight;
		PrintErrorNode = printErrorNode;
	}

	public PrinterSettings()
	{
		Font = _defaultFontFamily;
		FontSize = _defaultFontSize;
		Margins = _defaultMargins;
		PaperWidth = _defaultPaperWidth;
		PaperHeight = _defaultPaperHeight;
		PrintErrorNode = _defaultPrintErrorNode;
	}
}
