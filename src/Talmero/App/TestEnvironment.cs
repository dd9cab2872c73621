/*
 * Turns a JSON test settings file into a URL with a query string. It returns an empty string when
 * the file is missing, cannot be read, or is not enabled by its flag property. Errors are logged
 * through TalmeroDebug, which is aliased here as Console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talmero.Core;
using Console = Talmero.Core.TalmeroDebug;

namespace Talmero.App
{
	public static class TestEnvironment
	{
		/// <summary>
		/// Builds "&lt;protocol&gt;?k=v&amp;..." from a JSON settings object. Returns an empty
		/// string unless a "ValvoNex" property equals "true", compared case-insensitively. Values
		/// under "token" are collected separately and sent as a single "token" parameter.
		/// </summary>
		static string ToUrl(JObject jobject, string urlProtocol)
		{
			if (jobject == null) {
				throw new ArgumentNullException(nameof(jobject));
			}

			var queryParts = new List<string>();
			var addedTokens = new Dictionary<string, string>();

			bool isEnter = false;

			foreach (var property in jobject.Properties())
			{
				var name = property.Name;
				var value = property.Value;

				// This name is matched case-insensitively, while the flag property name below must
				// match exactly. Only an object value is used, and the first letter of each
				// entry's key is lowered.
				if (string.Compare(name, "token", true) == 0) {
					if (value is not JObject attributesObject) {
						continue;
					}

					foreach (var attribute in attributesObject)
					{
						var attributeValue = attribute.Value?.ToString();
						if (string.IsNullOrWhiteSpace(attributeValue)) {
							continue;
						}

						// Keys that differ only in their first letter, such as UserId and userId,
						// collapse to one entry, and the later value wins.
						addedTokens[ToCamelCase(attribute.Key)] = attributeValue;
					}

					continue;
				}

				// Every property that is not "token", the flag included, becomes a query pair in
				// property order; Add drops blank values.
				Add(queryParts, name, value.ToString());

				if (name == "ValvoNex") {
					isEnter = string.Compare("true", value.ToString(), true) == 0;
				}
			}

			if (!isEnter) {
				return "";
			}

			if (addedTokens.Count > 0) {
				Add(queryParts, "token", ArgumentUtils.BuildFakeJwt(addedTokens));
			}

			var urlBuilder = new StringBuilder();
			urlBuilder.Append(urlProtocol);

			if (queryParts.Count > 0) {
				urlBuilder.Append('?');
				urlBuilder.Append(string.Join("&", queryParts));
			}


			return urlBuilder.ToString();
		}

		static string ToCamelCase(string value)
		{
			if (string.IsNullOrEmpty(value)) {
				return value;
			}

			return char.ToLower(value[0]) + value.Substring(1);
		}

		static void Add(List<string> query, string key, string value)
		{
			if (string.IsNullOrWhiteSpace(value)) {
				return;
			}

			query.Add(Encode(key) + "=" + Encode(value));
		}

		/// <summary>
		/// Percent-encodes the text, so "a b" becomes "a%20b" and "&amp;" becomes "%26", which
		/// keeps the pairs separable.
		/// </summary>
		static string Encode(string value)
		{
			return Uri.EscapeDataString(value);
		}

		public static string Read(string path, string urlProtocol)
		{
			try {
				if (File.Exists(path)) {
					// Any exception from reading, deserializing or building the URL is logged and
					// turns into an empty string.
					return ToUrl(SerializeObject.Deserialize(File.ReadAllText(path)), urlProtocol);
				}
			}
			catch (Exception ex) {
				Console.LogError($"Failed to read test environment file: {ex}");
			}

			return "";
		}
	}
}
