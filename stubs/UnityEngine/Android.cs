// Stands in for Unity's AndroidJNI and AndroidJavaObject: a "Java class" is the stand-in type in this assembly
// whose full name is the Java class name (Sdk/MarketPlaceGooglePlay.cs, Sdk/ZendaRens.cs); Call invokes its methods by name.
using System;
using System.Reflection;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		/// <summary>JNI_OK: the player's main thread is always attached.</summary>
		public static int AttachCurrentThread() { return 0; }
	}

	public class AndroidJavaObject
	{
		readonly object java_object;

		public AndroidJavaObject(string className, params object[] args)
		{
			Type t = typeof(AndroidJavaObject).Assembly.GetType(className);
			if (t == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
			java_object = Activator.CreateInstance(t, args);
		}

		public void Call(string methodName, params object[] args) { Invoke(methodName, args); }

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return (ReturnType)Invoke(methodName, args); }

		object Invoke(string methodName, object[] args)
		{
			foreach (MethodInfo m in java_object.GetType().GetMethods())
				if (m.Name == methodName && m.GetParameters().Length == args.Length)
					return m.Invoke(java_object, BindingFlags.DoNotWrapExceptions, null, args, null);
			throw new Exception("java.lang.NoSuchMethodError: " + methodName);
		}
	}
}
