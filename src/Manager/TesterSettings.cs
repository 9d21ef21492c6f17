/*
 * Holds a tester's name, production line and serial number as a bindable record whose setters all
 * go through SetProperty, with a fixed placeholder text for each when nothing else is given. The
 * const fields feed both the JsonDefaultValue attributes and the constructors' optional
 * parameters, which both need compile-time constants. ToString and PrintMembers replace the
 * record-generated text with an explicit list of the three properties.
 */
using GALMEZA.Settings.Attributes;
using GALMEZA.MVVM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Text;

namespace GALMEZA.Settings.Manager;

public record TesterSettings : BindableRecordBase
{
    public const string _defaultTesterName = "galmeZa Tester";
    public const string _defaultProductionLine = "Not provided";
    public const string _defaultSerialNumber = "Not provided";

    /// <summary>
    /// Read at run time, so code in other assemblies sees the current text rather than a copy baked
    /// in at compile time, as happens with a const.
    /// </summary>
    public static readonly string DefaultTesterName = _defaultTesterName;
    public static readonly string DefaultProductionLine= _defaultProductionLine;
    public static readonly string DefaultSerialNumber = _defaultSerialNumber;

    #region Properties

    private string _name;

    [JsonDefaultValue(_defaultTesterName)]
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    private string _productionLine;

    [JsonDefaultValue(_defaultProductionLine)]
    public string ProductionLine
    {
        get => _productionLine;
        set => SetProperty(ref _productionLine, value);
    }

    private string _serialNumber;

    [JsonDefaultValue(_defaultSerialNumber)]
    public string SerialNumber
    {
        get => _serialNumber;
        set => SetProperty(ref _serialNumber, value);
    }

    #endregion Properties

    /// <summary>
    /// Assigns through the properties, not the fields, so each default passes through SetProperty
    /// like any later change.
    /// </summary>
    public TesterSettings()
    {
        Name = _defaultTesterName;
        ProductionLine = _defaultProductionLine;
        SerialNumber = _defaultSerialNumber;
    }

    /// <summary>
    /// Although every parameter is optional, a bare new TesterSettings() binds to the parameterless
    /// constructor, because C# prefers the overload that needs no default arguments, and
    /// GetDefaultSettings relies on that.
    /// </summary>
    public TesterSettings(string name = _defaultTesterName,
        string productionLine = _defaultProductionLine,
        string serialNumber = _defaultSerialNumber)
    {
        Name = name;
        ProductionLine = productionLine;
        SerialNumber = serialNumber;
    }

    #region Overrides

    /// <summary>Deconstructs this instance into its members.</summary>
    /// <returns>Returns the individual member variables.</returns>
    public void Deconstruct(out string name, out string productionLine, out string serialNumber)
    {
        name = Name;
        productionLine = ProductionLine;
        serialNumber = SerialNumber;
    }

    public static TesterSettings GetDefaultSettings()
    {
        return new TesterSettings();
    }

    /// <summary>Returns a string representation of current settings.</summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(TesterSettings));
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

        builder.Append(nameof(Name));
        builder.Append(" = ");
        builder.Append(Name);

        builder.Append(", ");
        builder.Append(nameof(ProductionLine));
        builder.Append(" = ");
        builder.Append(ProductionLine);

        builder.Append(", ");
        builder.Append(nameof(SerialNumber));
        builder.Append(" = ");
        builder.Append(SerialNumber);

        // Always true, so ToString adds a space before the closing brace; with no base members a
        // default instance prints TesterSettings { Name = galmeZa Tester, ProductionLine = Not
        // provided, SerialNumber = Not provided }.
        return true;
    }
    #endregion
}
