// Replaces JsonFx's JsonReader: Deserialize<T> hands on to Newtonsoft.Json (public fields filled by name; malformed input throws).
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value);
		}
	}
}
