/*
 * Reads comma-separated rows from a Resources text asset. Open loads the whole text and rewinds;
 * each ReadLine then continues from position, fills the caller's array and reuses one builder for
 * the field in progress.
 */
using System.Text;
using UnityEngine;

public class CsvParser
{
	string text = string.Empty;
	int position;
	StringBuilder field = new StringBuilder();

	//---------------------------
	public void Open(string resource)
	{
		TextAsset asset = Resources.Load<TextAsset>(resource);
		if(asset == null)
		{
			Debug.LogError("CsvParser::Open() : missing resource " + resource);
			return;
		}
		text = asset.text;
		position = 0;
	}

	//---------------------------
	// reads the next row into line; gives its field count, 0 at the end
	// a quoted field may hold commas, and "" for a quote
	public int ReadLine(string[] line)
	{
		if(position >= text.Length)
			return 0;

		int count = 0;
		bool quoted = false;
		while(position < text.Length)
		{
			char c = text[position++];
			if(quoted)
			{
				if(c != '"')
					field.Append(c);
				else if(position < text.Length && text[position] == '"')
					field.Append(text[position++]);
				else
					quoted = false;
			}
			else if(c == '"')
				quoted = true;
			else if(c == ',')
				StoreField(line, count++);
			else if(c == '\n')
				break;
			else if(c != '\r')
				field.Append(c);
		}
		// The row's last field ends at the newline or at the end of the text, not at a comma. For
		// a,b the a is stored at the comma and the b here, and 2 is returned. Fields beyond line's
		// length are counted but not kept.
		StoreField(line, count++);
		return count;
	}

	void StoreField(string[] line, int index)
	{
		if(index < line.Length)
			line[index] = field.ToString();
		field.Length = 0;
	}
}
