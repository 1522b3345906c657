// Stand-in for Unity's JNI bridge: FindClass finds the C# stand-in of a Java class (stubs/JavaSide.cs) by its
// path, GetStaticMethodID its static method of that JNI signature, and the CallStatic methods call it with the
// arguments decoded by that signature. Every call is printed and kept in `calls`.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Only the bool, int and reference members of Unity's jvalue union are present; Unity also has
	/// byte, char, short, long, float and double members.
	/// </summary>
	[StructLayout (LayoutKind.Explicit)]
	public struct jvalue
	{
		[FieldOffset (0)] public bool z;
		[FieldOffset (0)] public int i;
		[FieldOffset (0)] public IntPtr l;
	}

	public class AndroidJavaObject
	{
		private object value;

		/// <summary>Only java.lang.String is stood in for: the object holds its first argument.</summary>
		public AndroidJavaObject (string className, params object[] args)
		{
			// The class name is ignored here, unlike Unity, which constructs a Java object of the
			// named class.
			value = args [0];
		}

		public IntPtr GetRawObject ()
		{
			return AndroidJNI.NewRef (value);
		}
	}

	public static class AndroidJNI
	{
		public static List<string> calls = new List<string> ();

		internal static IntPtr NewRef (object target)
		{
			return GCHandle.ToIntPtr (GCHandle.Alloc (target));
		}

		private static object Deref (IntPtr reference)
		{
			return GCHandle.FromIntPtr (reference).Target;
		}

		private static string Signature (MethodInfo method)
		{
			StringBuilder sig = new StringBuilder ("(");
			foreach (ParameterInfo p in method.GetParameters ()) {
				sig.Append (TypeCode (p.ParameterType));
			}
			return sig.Append (")").Append (TypeCode (method.ReturnType)).ToString ();
		}

		private static string TypeCode (Type type)
		{
			if (type == typeof(string)) {
				return "Ljava/lang/String;";
			}
			return type == typeof(int) ? "I" : type == typeof(bool) ? "Z" : "V";
		}

		public static IntPtr FindClass (string name)
		{
			return NewRef (typeof(AndroidJNI).Assembly.GetType (name.Replace ('/', '.'), true));
		}

		public static IntPtr GetStaticMethodID (IntPtr clazz, string name, string sig)
		{
			foreach (MethodInfo method in ((Type)Deref (clazz)).GetMethods (BindingFlags.Public | BindingFlags.Static)) {
				if (method.Name == name && Signature (method) == sig) {
					return NewRef (method);
				}
			}
			throw new MissingMethodException ("No Java method " + name + sig);
		}

		private static object Call (IntPtr methodID, jvalue[] args)
		{
			MethodInfo method = (MethodInfo)Deref (methodID);
			ParameterInfo[] parameters = method.GetParameters ();
			object[] values = new object[parameters.Length];
			for (int k = 0; k < values.Length; k++) {
				Type type = parameters [k].ParameterType;
				values [k] = type == typeof(string) ? Deref (args [k].l) : type == typeof(int) ? (object)args [k].i : args [k].z;
			}
			string call = method.DeclaringType.Name + "." + method.Name + "(" + string.Join (", ", values) + ")";
			calls.Add (call);
			Console.WriteLine ("JNI: " + call);
			return method.Invoke (null, values);
		}

		/// <summary>
		/// The class argument is ignored, and the method id alone picks the C# method, whereas
		/// Unity passes both to JNI.
		/// </summary>
		public static void CallStaticVoidMethod (IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			Call (methodID, args);
		}

		public static int CallStaticIntMethod (IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			return (int)Call (methodID, args);
		}

		public static bool CallStaticBooleanMethod (IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			return (bool)Call (methodID, args);
		}

		public static string CallStaticStringMethod (IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			return (string)Call (methodID, args);
		}
	}
}
