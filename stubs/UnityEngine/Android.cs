// Stand-in for the Unity engine: the bridge between C# and the Android player's Java side.
using System;
using System.Reflection;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		// as the Android player offers it to Java: queued, delivered on the next frame
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			UnityEngine.Engine.Post(() => UnityEngine.GameObject.Find(gameObjectName).SendMessage(methodName, message));
		}
	}
}

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	// calls the static methods of the stand-in class whose full C# name is the Java class name
	public class AndroidJavaClass : IDisposable
	{
		Type type;

		public AndroidJavaClass(string className)
		{
			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if(type == null)
					type = assembly.GetType(className);
			}
			if(type == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			CallStatic<object>(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			MethodInfo method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
			if(method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			try
			{
				return (T)method.Invoke(null, args);
			}
			catch(TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public void Dispose()
		{
		}
	}
}
