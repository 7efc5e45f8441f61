// Stand-in for the game engine's Android bridge (UnityEngine.AndroidJavaClass / AndroidJavaObject): calls
// go by name to the classes of the stand-in phone (AndroidPhone.cs) instead of a Java VM.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal readonly Type type;
		internal readonly object instance;

		internal AndroidJavaObject(Type type, object instance)
		{
			this.type = type;
			this.instance = instance;
		}

		public T Call<T>(string methodName, params object[] args) { return Convert<T>(Invoke(instance, methodName, args)); }
		public void Call(string methodName, params object[] args) { Invoke(instance, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(Invoke(null, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, methodName, args); }

		public T GetStatic<T>(string fieldName)
		{
			FieldInfo f = type.GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
			if (f == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
			return Convert<T>(f.GetValue(null));
		}

		public void Dispose() { }

		object Invoke(object target, string methodName, object[] args)
		{
			args = (args ?? new object[0]).Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).instance : a).ToArray();
			MethodInfo m = type.GetMethods(BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance))
				.FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length == args.Length);
			if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		static T Convert<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return value == null ? default(T) : (T)(object)new AndroidJavaObject(value.GetType(), value);
			return (T)value;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Android.AndroidPhone.FindClass(className), null) { }
	}
}
