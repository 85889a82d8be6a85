/*
 * Wraps reflection calls that reach members the Entity Framework metadata types do not expose
 * publicly: creating objects through non-public constructors, reading and writing properties, and
 * calling non-public instance or static methods. Each call finds the member by name, and for
 * methods and the first Create overload also by the runtime types of the given arguments, then
 * throws TypeLoadException when nothing fits. Property lookups try public members first and fall
 * back to non-public instance ones.
 */
using System.Data.EntityClient;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Data.Metadata.Edm;
using System.Data.Common;
using System;

namespace JallaRel.Data.Entity.Design
{
	internal static class ReflectionHelper
	{
		/// <summary>
		/// Matching uses the runtime type of each argument, so a null argument is rejected because
		/// it has no type; with no arguments this looks for a non-public parameterless constructor.
		/// Only non-public instance constructors are searched, so a public constructor is never
		/// chosen.
		/// </summary>
		public static T Create<T>(params object[] args)
			where T: class
		{
			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null)
					  throw new ArgumentNullException("args");

				types[i] = args[i] == null ? null : args[i].GetType();
			}

			var ci = typeof (T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
			if (ci == null)
			{
				// fall back to the first constructor with the same number of parameters
				var cons = typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
				int argsCount = args.Length;
				// The pick depends on the order reflection returns constructors in; if the
				// argument types do not fit the chosen one, Invoke throws rather than converting.
				foreach (ConstructorInfo c in cons)
				{
					if (c.GetParameters().Length == argsCount)
					{
						ci = c;
						break;
					}
				}
			}

			if (ci == null)
				throw new TypeLoadException("Can't find requected constructor for " + typeof(T).FullName + " type.");

			return (T)ci.Invoke(args);
		}

		/// <summary>
		/// Takes the parameter types explicitly, which lets a type differ from its value's runtime
		/// type; no fallback by parameter count is tried.
		/// </summary>
		public static T Create<T>(Type[] types, params object[] args)
			where T: class
		{
			var ci = typeof (T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
			if(ci == null)
				throw new TypeLoadException("Can't find requected constructor for " + typeof(T).FullName + " type.");

			return (T)ci.Invoke(args);
		}

		/// <summary>
		/// The result is cast straight to T, so T must match the boxed property value, for example
		/// DataSpace for the property read by DataSpaceChecker.
		/// </summary>
		public static T GetPropertyValue<T>(object obj, string propertyName)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			PropertyInfo pi = obj.GetType().GetProperty(propertyName);

			if (pi == null)
			{
				pi = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);

				if(pi != null)
					return (T)pi.GetValue(obj, BindingFlags.Instance | BindingFlags.NonPublic, null, null, CultureInfo.CurrentCulture);
			}

			if (pi == null)
				throw new TypeLoadException(string.Format("Can't load property {0}.{1}.", obj.GetType().FullName, propertyName));

			return (T)pi.GetValue(obj, null);
		}

		/// <summary>
		/// Uses the same public-then-non-public lookup as GetPropertyValue but reports a missing
		/// property as false instead of throwing.
		/// </summary>
		public static bool PropertyExists(object obj, string propertyName)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			PropertyInfo pi = obj.GetType().GetProperty(propertyName);

			if (pi == null)
			{
				pi = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
			}
			return pi != null;
		}

		public static void SetPropertyValue<T>(object obj, string propertyName, T value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			PropertyInfo pi = obj.GetType().GetProperty(propertyName);

			if (pi == null)
			{
				pi = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
			}

			if (pi == null)
				throw new TypeLoadException(string.Format("Can't load property {0}.{1}.", obj.GetType().FullName, propertyName));

			pi.SetValue(obj, value, null);
		}

		/// <summary>
		/// Only non-public instance methods are searched, so a public method of that name is not
		/// found and leads to TypeLoadException.
		/// </summary>
		public static object Invoke(object obj, string methodName, params object[] args)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null)
					throw new ArgumentNullException("args");

				types[i] = args[i].GetType();
			}

			MethodInfo mi = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
			if (mi == null)
				throw new TypeLoadException(string.Format("Can't load property {0}.{1}.", obj.GetType().FullName, methodName));

			return mi.Invoke(obj, args);
		}

		/// <summary>
		/// Finds a non-public static method on T by name and argument runtime types, invokes it
		/// with no target and casts its return value to RetVal.
		/// </summary>
		public static RetVal InvokeStatic<T, RetVal>(string methodName, params object[] args)
		{
			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null)
					throw new ArgumentNullException("args");

				types[i] = args[i].GetType();
			}

			var mi = typeof(T).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic, null, types, null);
			if(mi == null)
				throw new TypeLoadException(string.Format("Can't load static method {0}.{1}.", typeof(T).FullName, methodName));

			return (RetVal) mi.Invoke(null, args);
		}
	}
}
