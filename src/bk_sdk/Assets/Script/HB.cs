using UnityEngine;

public static class HB
{
	//---------------------------
	// receipts stay out of release logs
	public static void LogSensitiveData(string format, params object[] args)
	{
		if(Debug.isDebugBuild)
			Debug.LogFormat(format, args);
	}
}
