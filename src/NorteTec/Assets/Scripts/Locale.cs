using System.Collections.Generic;

public static class Locale
{
	static Dictionary<int, string> texts = new Dictionary<int, string>();

	//---------------------------
	// keeps column lang of each row under the hash of its key
	public static void InitWithCsv(CsvParser parser, string[] line, int lang)
	{
		texts.Clear();
		int count;
		while((count = parser.ReadLine(line)) > 0)
		{
			if(count > lang)
				texts[Hash(line[0])] = line[lang];
		}
	}

	//---------------------------
	public static string Get(int id)
	{
		string text;
		return texts.TryGetValue(id, out text) ? text : string.Empty;
	}

	//---------------------------
	// h = 31*h + c, wrapping as a 32-bit int
	static int Hash(string key)
	{
		int h = 0;
		for(int i = 0; i < key.Length; ++i)
		{
			h = 31 * h + key[i];
		}
		return h;
	}
}
