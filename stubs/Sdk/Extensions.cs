// Stand-in for the connector host's SDK: conversions of setting values.
using System;
using System.ComponentModel;
using System.Globalization;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Extensions
{
    /// <summary>
    /// Converts a setting's value.
    /// </summary>
    public static class SettingExtensions
    {
        /// <summary>
        /// The value converted to T; throws when it cannot be converted.
        /// </summary>
        public static T ValueAs<T>(this ISetting setting, IFormatProvider format_provider = null)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFromString(null, (format_provider as CultureInfo) ?? CultureInfo.InvariantCulture, setting.Value);
        }

        /// <summary>
        /// The value as an integer, or default_value when it is not one.
        /// </summary>
        public static int ValueAsInt32(this ISetting setting, int default_value)
        {
            return int.TryParse(setting.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : default_value;
        }
    }
}
