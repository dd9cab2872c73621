/*
 * Reads options from the process command line and from URL-style query strings, and converts their
 * text to typed values. Lookups of "key value" pairs and of URL arguments go through
 * Environment.GetCommandLineArgs. URL arguments lose their protocol prefix, are cut to the part
 * between '?' and '#', and are split into a case-insensitive key/value dictionary. The GetValue
 * overloads feed either source into one converter that falls back to a caller-given default on
 * missing or unparsable text. Base64url helpers build and read JWT-shaped tokens holding a flat
 * string-to-string claim set, and the Result structs pair a success flag with payload data.
 */
using System;
using Talmero.Core;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talmero.App
{
    /// <summary>
    /// Immutable pair of a success flag and a payload; Fail can still carry data, so the outcome is
    /// read from success, not from whether data is null.
    /// </summary>
    public readonly struct Result<T>
    {
        public readonly bool success;
        public readonly T data;

        public static Result<T> Success() => new(true, default);
        public static Result<T> Success(T data) => new(true, data);
        public static Result<T> Fail() => new(false, default);
        public static Result<T> Fail(T data) => new(false, data);

        public Result(bool success, T data)
        {
            this.success = success;
            this.data = data;
        }
    }

    /// <summary>
    /// Two-payload variant of Result with the same rule: success decides the outcome, and any
    /// factory may leave the payloads at default.
    /// </summary>
    public readonly struct Result<T1, T2>
    {
        public readonly bool success;
        public readonly T1 data1;
        public readonly T2 data2;

        public static Result<T1, T2> Success() => new(true, default, default);
        public static Result<T1, T2> Success(T1 data1, T2 data2) => new(true, data1, data2);
        public static Result<T1, T2> Fail() => new(false, default, default);
        public static Result<T1, T2> Fail(T1 data1, T2 data2) => new(false, data1, data2);

        public Result(bool success, T1 data1, T2 data2)
        {
            this.success = success;
            this.data1 = data1;
            this.data2 = data2;
        }
    }

    public static class ArgumentUtils
    {
        /// <summary>
        /// Returns the argument right after the first exact, case-sensitive match of key, scanning
        /// from args[0]; if key is absent or is the last argument, the result is an empty string,
        /// so a key with no following token reads as missing.
        /// </summary>
        public static string GetCommandLineArgumentValue(string key)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == key && i + 1 < args.Length)
                {
                    return args[i + 1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Skips args[0] and returns the first non-blank argument that begins with openUrl,
        /// ignoring case; returns an empty string when none does.
        /// </summary>
        public static string GetCommandLineURLValue(string openUrl)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args == null || args.Length == 0)
                return "";

            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.IsNullOrWhiteSpace(arg)) continue;

                if (arg.StartsWith(openUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return arg;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds a token shaped header.payload. with an empty third segment: the header declares
        /// alg none, and each claim becomes a string-valued JSON member, which DecodeJwtPayload
        /// reads back.
        /// </summary>
        public static string BuildFakeJwt(Dictionary<string, string> claims)
        {
            string header = Base64UrlEncode(System.Text.Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}"));
            var claimsList = new System.Collections.Generic.List<string>();
            foreach (var kv in claims)
            {
                claimsList.Add($"\"{kv.Key}\":\"{kv.Value}\"");
            }
            string payloadJson = $"{{{string.Join(",", claimsList)}}}";
            string payload = Base64UrlEncode(System.Text.Encoding.UTF8.GetBytes(payloadJson));
            return header + "." + payload + ".";
        }

        public static Dictionary<string, string> DecodeJwtPayload(string token)
        {
            var parts = token.Split('.');
            // Exactly three dot-separated segments are required; a token from BuildFakeJwt ends
            // with '.', which yields an empty third segment and so passes.
            if (parts.Length != 3)
                throw new FormatException("Invalid JWT format.");
            string payload = parts[1]
                .Replace('-', '+')
                .Replace('_', '/');
            // Restores the padding base64url drops: a 6-character payload gets (4 - 6 % 4) % 4 = 2
            // '=' characters, while an 8-character one gets (4 - 0) % 4 = 0.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload));
            return ParseFlatJson(json);
        }

        /// <summary>
        /// Only members of the form "key":"value" with word-character keys are captured, so
        /// numbers, booleans and nested objects are skipped; keys compare case-insensitively and a
        /// later duplicate overwrites an earlier one.
        /// </summary>
        static Dictionary<string, string> ParseFlatJson(string json)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var matches = new Regex("\"(\\w+)\"\\s*:\\s*\"([^\"]*)\"").Matches(json);
            foreach (Match m in matches)
            {
                result[m.Groups[1].Value] = m.Groups[2].Value;
            }
            return result;
        }

        /// <summary>
        /// Standard base64 mapped to the URL-safe alphabet ('+' to '-', '/' to '_') with trailing
        /// '=' removed; DecodeJwtPayload reverses each step.
        /// </summary>
        public static string Base64UrlEncode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes)
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }

        /// <summary>
        /// Trims the argument, removes urlProtocol if it leads (ignoring case), then parses the
        /// query. For example, with protocol "p:" the argument "p:x?a=1&amp;b=c+d#f" gives query
        /// "a=1&amp;b=c+d" and the dictionary {a: "1", b: "c d"}. An argument without '?' yields an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ExtractURLParmas(string argument, string urlProtocol)
        {
            string value = argument.Trim();
            if (value.StartsWith(urlProtocol, StringComparison.OrdinalIgnoreCase))
                value = value.Substring(urlProtocol.Length);

            string query = ExtractQuery(value);

            return ParseQuery(query);
        }

        private static string ExtractQuery(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            int qIndex = value.IndexOf('?');
            if (qIndex < 0)
                return "";

            string query = value.Substring(qIndex + 1);
            // Anything from '#' on is a fragment and is not part of the query.
            int hashIndex = query.IndexOf('#');
            if (hashIndex >= 0)
                query = query.Substring(0, hashIndex);
            return query;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query))
                return dict;

            // Empty segments from "&&" or a trailing '&' are dropped; each pair splits on its
            // first '=' only, so "k=a=b" maps k to "a=b", and a bare "k" maps to an empty string.
            // Pairs whose decoded key is empty are skipped, and a repeated key keeps its last
            // value.
            string[] pairs = query.Split('&', StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                string[] kv = pair.Split('=', 2);
                string key = UrlDecode(kv[0]);
                if (string.IsNullOrEmpty(key))
                    continue;
                string val = (kv.Length > 1) ? UrlDecode(kv[1]) : "";
                dict[key] = val;
            }
            return dict;
        }

        private static string UrlDecode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            // '+' becomes a space before percent-decoding, so a literal plus must arrive as %2B.
            value = value.Replace("+", " ");
            try
            {
                return Uri.UnescapeDataString(value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Returns defaultValue for null or empty text without logging. Enums parse by name
        /// ignoring case; int, float and double use the invariant culture, so "1.5" parses as a
        /// float but makes int.Parse throw; bools also accept "1" and "0"; DateTime parses with the
        /// current culture; any other type goes through Convert.ChangeType. Any parse failure logs
        /// a warning and returns defaultValue.
        /// </summary>
        private static T ConvertStringToValue<T>(string value, T defaultValue)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    Type t = typeof(T);

                    if (t.IsEnum)
                        return (T)Enum.Parse(t, value, true);

                    if (t == typeof(int)) return (T)(object)int.Parse(value, CultureInfo.InvariantCulture);
                    if (t == typeof(float)) return (T)(object)float.Parse(value, CultureInfo.InvariantCulture);
                    if (t == typeof(bool))
                    {
                        if (value == "1")
                            return (T)(object)true;
                        if (value == "0")
                            return (T)(object)false;

                        return (T)(object)bool.Parse(value);
                    }
                    if (t == typeof(double)) return (T)(object)double.Parse(value, CultureInfo.InvariantCulture);
                    if (t == typeof(string)) return (T)(object)value;
                    if (t == typeof(DateTime)) return (T)(object)DateTime.Parse(value);

                    return (T)Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                }
                catch
                {
                    TalmeroDebug.LogWarning($"Failed to convert value: value: {value} to type {typeof(T).Name}");
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Reports whether key appears as a whole, case-sensitive argument anywhere in the command
        /// line, args[0] included.
        /// </summary>
        public static bool HasFlag(string key)
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (var arg in args)
            {
                if (arg == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Missing keys and keys with no following argument both reach the converter as empty text,
        /// so they return failedValue without a warning.
        /// </summary>
        public static T GetValue<T>(string key, T failedValue)
        {
            string value = GetCommandLineArgumentValue(key);
            return ConvertStringToValue(value, failedValue);
        }

        public static T GetValue<T>(string key)
        {
            return GetValue(key, default(T));
        }

        /// <summary>
        /// Lookups follow the dictionary's own comparer; dictionaries from ExtractURLParmas ignore
        /// key case.
        /// </summary>
        public static T GetValue<T>(Dictionary<string, string> dict, string key, T failedValue)
        {
            return ConvertStringToValue(GetValue(dict, key), failedValue);
        }

        public static T GetValue<T>(Dictionary<string, string> dict, string key)
        {
            return GetValue<T>(dict, key, default(T));
        }

        /// <summary>
        /// Returns an empty string for a missing key, which the converter treats as absent.
        /// </summary>
        public static string GetValue(Dictionary<string, string> dict, string key)
        {
            if (!dict.TryGetValue(key, out var value))
                return "";
            return value;
        }
    }
}
