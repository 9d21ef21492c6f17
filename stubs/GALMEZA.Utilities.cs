// Stand-in for the GALMEZA.Utilities sibling library, which no registry serves: the type, file path
// and colour helpers that the settings library calls.
using System.Drawing;
using System.Globalization;

namespace GALMEZA.Utilities.UtilityFunctions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Whether null can be stored in a value of this type: reference types and Nullable&lt;T&gt;.
        /// </summary>
        public static bool IsOfNullableType(this Type type)
            => !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

        public static bool AcceptsValue(this Type type, object? value)
            => value is null ? type.IsOfNullableType() : type.IsInstanceOfType(value);
    }
}

namespace GALMEZA.Utilities
{
    public static class FilePathUtilities
    {
        /// <summary>
        /// Throws unless the path is given, has the extension (ignoring case) and names an existing
        /// file.
        /// </summary>
        public static void ValidateFilepath(string path, string extension)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("The file path cannot be null or whitespace.", nameof(path));
            }

            if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"The file '{path}' must have the extension '{extension}'.", nameof(path));
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"The file '{path}' does not exist.", path);
            }
        }
    }

    public static class ColorUtilities
    {
        /// <summary>
        /// Reads "AARRGGBB" or "RRGGBB" hex, with or without a leading '#'.
        /// </summary>
        public static Color StringToColor(string text)
        {
            var hex = text.TrimStart('#');
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
            {
                argb |= 0xFF000000;
            }

            return Color.FromArgb(unchecked((int)argb));
        }

        /// <summary>
        /// Writes the colour as hex, "#AARRGGBB" with both flags set.
        /// </summary>
        public static string ColorToString(Color color, bool includeAlpha, bool includeHash)
        {
            var hex = includeAlpha ? $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}" : $"{color.R:X2}{color.G:X2}{color.B:X2}";
            return includeHash ? "#" + hex : hex;
        }
    }
}
