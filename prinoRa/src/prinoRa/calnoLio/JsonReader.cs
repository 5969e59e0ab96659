using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace prinoRa.calnoLio
{
    /// <summary>
    /// Static helpers that read JSON files with Newtonsoft.Json.
    /// </summary>
    class JsonReader
    {
		public static JObject Deserialize()
		{
			//1. Read json file
			//2. convert it to structured json
			//3. convert to c# format and return
			using (StreamReader r = File.OpenText(@"C:\Temp\SoftwareVersionInfo.json"))
			using (JsonTextReader reader = new JsonTextReader(r))
			{
				// The result is null when the file's root token is not a JSON object.
				return JToken.ReadFrom(reader) as JObject;
			}
		}

	/// <summary>
	/// Returns default(T), which is null for classes, on any read or parse failure instead of
	/// throwing; the failure is logged.
	/// </summary>
	public static T Deserialize<T>(string filePath)
	{
		try
		{
			var serializer = new JsonSerializer();
			using (StreamReader sr = File.OpenText(filePath))
            using (JsonTextReader reader = new JsonTextReader(sr))
			{
                return serializer.Deserialize<T>(reader);
			}
		}
		catch (Exception ex)
		{
			Logging.LogException(ex, "Could not read " + filePath);
			}
				return default(T);
			}
	}
}
