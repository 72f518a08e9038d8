// Stand-in for Unity's UnityEngine.Localization.SmartFormat.Smart: fills {0}, {name} and {name:format} placeholders from the arguments (by index, dictionary key, or field/property name).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine.Localization.SmartFormat
{
    public static class Smart
    {
        private static readonly Regex s_Placeholder = new Regex(@"\{([^{}:]+)(?::([^{}]*))?\}");

        public static string Format(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format)) return format ?? "";
            args ??= new object[0];
            return s_Placeholder.Replace(format, match =>
            {
                string selector = match.Groups[1].Value.Trim();
                if (!TryFind(selector, args, out object value)) return match.Value;
                string spec = match.Groups[2].Success ? match.Groups[2].Value : null;
                return spec != null && value is IFormattable formattable
                    ? formattable.ToString(spec, CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }

        private static bool TryFind(string selector, object[] args, out object value)
        {
            if (int.TryParse(selector, out int index))
            {
                value = index >= 0 && index < args.Length ? args[index] : null;
                return index >= 0 && index < args.Length;
            }
            foreach (object arg in args)
            {
                if (arg is IDictionary dictionary && dictionary.Contains(selector))
                {
                    value = dictionary[selector];
                    return true;
                }
                if (arg == null) continue;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
                PropertyInfo property = arg.GetType().GetProperty(selector, flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    value = property.GetValue(arg);
                    return true;
                }
                FieldInfo field = arg.GetType().GetField(selector, flags);
                if (field != null)
                {
                    value = field.GetValue(arg);
                    return true;
                }
            }
            value = null;
            return false;
        }
    }
}
