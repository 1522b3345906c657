// Stand-in for the JsonData members the game's scripts call that the LitJson 0.19.0 package lacks,
// written as extension methods over the package's own JsonData.
using System.Collections.Generic;

namespace LitJson
{
	public static class JsonDataExtensions
	{
		public static bool HasKey (this JsonData data, string key)
		{
			return data.IsObject && data.ContainsKey (key);
		}

		public static IList<string> GetKeys (this JsonData data)
		{
			return new List<string> (data.Keys);
		}

		public static float ToFloat (this JsonData data)
		{
			if (data.IsDouble) {
				return (float)(double)data;
			}
			return data.IsLong ? (long)data : (int)data;
		}

		public static int GetInt (this JsonData data)
		{
			return (int)data;
		}

		public static bool GetBoolean (this JsonData data)
		{
			return (bool)data;
		}
	}
}
