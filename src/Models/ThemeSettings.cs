/*
 * Holds UI theme choices as a bindable record whose accent color has two forms. ColorStr is
 * serialized under "Color", and AccentColor is the Color used for editing. UpdateEditableData
 * parses the string into the color, and UpdateSerializableData writes the color back. Each
 * constructor calls the method that matches the form it set, and a change to one form reaches the
 * other only through these two methods.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using GALMEZA.Utilities;

using Newtonsoft.Json;

using System.Drawing;

namespace GALMEZA.Settings.Models;

/// <summary>
/// A record containing settings relating to representations of the UI.
/// </summary>
[JsonConverter(typeof(JsonAdvConverter))]
public record class ThemeSettings : BindableRecordBase, IEditableSettingDescriptor
{
	private const string _defaultTheme = "Light";
	private const string _defaultColorStr = "FF0000FF";
	private const string _defaultMahAppsTheme = "Dark.Blue";
	private const bool _defaultUseWindowsAccent = false;

	/// <summary>
	/// Exposes the default MahApps theme outside the class, since the private constant cannot be
	/// reached from there.
	/// </summary>
	public static readonly string DefaultMahAppsTheme = _defaultMahAppsTheme;

	private string _name;
	[JsonDefaultValue(_defaultTheme)]
	public string Name
	{
		get => _name;
		set => SetProperty(ref _name, value);
	}

	private bool _useWindowsAccent = _defaultUseWindowsAccent;
	[JsonDefaultValue(_defaultUseWindowsAccent)]
	public bool UseWindowsAccent
	{
		get => _useWindowsAccent;
		set => SetProperty(ref _useWindowsAccent, value);
	}

	[JsonProperty("Color"), JsonDefaultValue(_defaultColorStr)]
	public string ColorStr { get; set; }

	private Color _accentColor;
	[JsonEditableProperty]
	public Color AccentColor
	{
		get => _accentColor;
		set => SetProperty(ref _accentColor, value);
	}

	[JsonProperty("MahApps"), JsonDefaultValue(_defaultMahAppsTheme)]
	public string MahApps { get; set; }

	public ThemeSettings()
	{
		Name = _defaultTheme;
		UseWindowsAccent = _defaultUseWindowsAccent;
		ColorStr = _defaultColorStr;
		MahApps = _defaultMahAppsTheme;

		// Parses the default color string so that AccentColor is filled in; without this call
		// AccentColor would keep the empty default Color value.
		UpdateEditableData();
	}

	public ThemeSettings(string theme, bool useWindowsColor, Color accentColor, string mahAppsTheme = _defaultMahAppsTheme)
	{
		Name = theme;
		UseWindowsAccent = useWindowsColor;
		AccentColor = accentColor;
		MahApps = mahAppsTheme;

		UpdateSerializableData();
	}

	public void UpdateEditableData()
	{
		AccentColor = ColorUtilities.StringToColor(ColorStr);
	}

	public void UpdateSerializableData()
	{
		ColorStr = ColorUtilities.ColorToString(AccentColor, true, true);
	}
}
