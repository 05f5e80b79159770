using System.Text;

public static class StupidGC
{
	static StringBuilder builder = new StringBuilder(256);

	//---------------------------
	// one builder kept for every text and id
	public static string ToString(params object[] parts)
	{
		builder.Length = 0;
		for(int i = 0; i < parts.Length; ++i)
		{
			builder.Append(parts[i]);
		}
		return builder.ToString();
	}
}
