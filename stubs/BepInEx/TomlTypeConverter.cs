// Stand-in for BepInEx's TomlTypeConverter (not BepInEx's code): setting values to and from the text a .cfg file holds.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public static class TomlTypeConverter
    {
        /// <summary>
        /// The set is fixed in this stub; BepInEx's converter also takes further types through
        /// AddConverter, which is absent here, so only these types and enums convert.
        /// </summary>
        private static readonly Type[] Supported =
        {
            typeof(string), typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort),
            typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        public static bool CanConvert(Type type) => type != null && (type.IsEnum || Array.IndexOf(Supported, type) >= 0);

        public static Type[] GetSupportedTypes() => (Type[]) Supported.Clone();

        public static string ConvertToString(object value, Type valueType)
        {
            if (!CanConvert(valueType)) throw new InvalidOperationException("Cannot convert from type " + valueType);
            if (value == null) return valueType == typeof(string) ? "" : throw new ArgumentNullException(nameof(value));
            if (valueType == typeof(string)) return Escape((string) value);
            if (valueType == typeof(bool)) return (bool) value ? "true" : "false";
            if (valueType.IsEnum) return Enum.ToObject(valueType, value).ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (!CanConvert(valueType)) throw new InvalidOperationException("Cannot convert to type " + valueType);
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (valueType == typeof(string)) return Unescape(value);
            if (valueType == typeof(bool)) return bool.Parse(value.Trim());
            if (valueType.IsEnum) return Enum.Parse(valueType, value.Trim(), true);
            return Convert.ChangeType(value.Trim(), valueType, CultureInfo.InvariantCulture);
        }

        public static T ConvertToValue<T>(string value) => (T) ConvertToValue(value, typeof(T));
        public static string ConvertToString<T>(T value) => ConvertToString(value, typeof(T));

        private static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append(@"\n"); break;
                    case '\r': sb.Append(@"\r"); break;
                    case '\t': sb.Append(@"\t"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 == s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n);
            }

            return sb.ToString();
        }
    }
}
