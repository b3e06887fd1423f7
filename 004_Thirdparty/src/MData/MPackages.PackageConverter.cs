/*
 * Reads a JSON value by populating a new JPackages object through the serializer; a JSON null
 * gives null instead.
 */
using System;
using Newtonsoft.Json;

namespace MData
{
	public partial class MPackages
	{
		partial class PackageConverter
		{
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null) {
					return null;
				}
				JPackages packages = new JPackages();
				serializer.Populate(reader, packages);
				return packages;
			}
		}
	}
}
