/*
 * Fetches share data from the game's server. GetServerInfo reads serverinfo.txt as key=value
 * lines, keeps shareLink, and saves the image named by shareImage into downloadPath. It then sets
 * the volatile imagesCompleted whether or not any of this worked, so another thread can see that
 * it finished. GetShareImagePath gives an empty string when no image file exists. downloadPath has
 * to be set first; if it is null, Path.Combine throws and the error is caught like a network
 * failure.
 */
using System;
using System.IO;
using System.Net.Http;
using UnityEngine;

public static class Web
{
	const string SERVER_INFO = "serverinfo.txt";
	const string SHARE_IMAGE = "share.png";

	// the game's web server
	public static string serverUrl = "http://127.0.0.1:8765/";

	public static string downloadPath;
	public static string shareLink = string.Empty;
	public static volatile bool imagesCompleted = false;

	//---------------------------
	// runs on its own thread: the share link, then the share image
	public static void GetServerInfo()
	{
		try
		{
			using(HttpClient client = new HttpClient())
			{
				string imageName = null;
				foreach(string line in client.GetStringAsync(serverUrl + SERVER_INFO).Result.Split('\n'))
				{
					int split = line.IndexOf('=');
					if(split < 0)
						continue;
					string key = line.Substring(0, split);
					// Trim drops the trailing \r of CRLF lines. The key is not trimmed, so
					// "shareLink = x" would not match.
					string value = line.Substring(split + 1).Trim();
					if(key == "shareLink")
						shareLink = value;
					else if(key == "shareImage")
						imageName = value;
				}
				if(imageName != null)
					File.WriteAllBytes(Path.Combine(downloadPath, SHARE_IMAGE), client.GetByteArrayAsync(serverUrl + imageName).Result);
			}
		}
		catch(Exception e)
		{
			Debug.Log("Web::GetServerInfo() : " + e.GetBaseException().Message);
		}
		imagesCompleted = true;
	}

	//---------------------------
	public static string GetShareImagePath()
	{
		string path = Path.Combine(downloadPath, SHARE_IMAGE);
		return File.Exists(path) ? path : string.Empty;
	}
}
