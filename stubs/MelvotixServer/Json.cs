// Stand-in for the MELVOTIX backend's JSON answers: the app's Models types written as System.Text.Json reads them, without their UI-only members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace MelvotixServer
{
	public static class Json
	{
		static readonly ConcurrentDictionary<string, JsonSerializerOptions> optionsByFields = new ConcurrentDictionary<string, JsonSerializerOptions>();

		static readonly JsonSerializerOptions plain = Options(null, null);

		static JsonSerializerOptions Options(Type type, string[] fields) => new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver
			{
				Modifiers =
				{
					info =>
					{
						if (info.Type != type || info.Kind != JsonTypeInfoKind.Object) return;
						foreach (var property in info.Properties.Where(p => !fields.Contains(p.Name)).ToList())
							info.Properties.Remove(property);
					},
				},
			},
		};

		public static string Write(object value) => JsonSerializer.Serialize(value, plain);

		public static string Only<T>(IEnumerable<T> rows, params string[] fields) =>
			JsonSerializer.Serialize(rows.ToList(), optionsByFields.GetOrAdd(typeof(T).FullName + ":" + string.Join(",", fields), key => Options(typeof(T), fields)));
	}
}
