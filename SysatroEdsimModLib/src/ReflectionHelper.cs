using System;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.CSharp;

namespace Sysatro.Edsim.ModLib
{
	/// <summary>
	/// Helper class for the System.Reflection framework
	/// </summary>
	public static class ReflectionHelper
	{
		/// <summary>
		/// Check hidden fields in class heiarchy
		/// </summary>
		public static Dictionary<string, FieldInfo> GetNonHiddenFields(Type type, Dictionary<string, FieldInfo> list)
		{
			FieldInfo[] fieldInfos;

			// Check if instance variable
			if (list == null)
				list = new Dictionary<string, FieldInfo>();
			// DeclaredOnly limits this to the fields of this level; the recursion below walks up
			// the base types.
			fieldInfos = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			foreach (FieldInfo fieldInfo in fieldInfos) 
			{
				// Only public and protected fields are checked; private fields may share a name
				// across levels.
				if (fieldInfo.IsPublic || fieldInfo.IsFamily)
				{
					// Derived types are visited first, so a base field with a name already seen
					// means a derived field hides it.
					if (!list.ContainsKey(fieldInfo.Name))
						list.Add(fieldInfo.Name, fieldInfo);
					else
						throw new HiddenFieldException(type, fieldInfo);
				}
			}

			// Check base class (recursive call)
			if (type.BaseType != null)
				GetNonHiddenFields(type.BaseType, list);
			
			return list;
		}

		/// <summary>
		/// Get all properties of the class
		/// </summary>
		/// <param name="type">Type of class</param>
		/// <returns></returns>
		public static Dictionary<string, PropertyInfo> GetProperties(Type type)
		{
			Dictionary<string, PropertyInfo> list = new Dictionary<string, PropertyInfo>();
			PropertyInfo[] propertyInfos;

			propertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo propertyInfo in propertyInfos)
			{
				// Overloaded indexers share the name "Item" and would make Add throw on the
				// duplicate key.
				list.Add(propertyInfo.Name, propertyInfo);
			}
			
			return list;
		}

		/// <summary>
		/// Check if method is overrided
		/// </summary>
		/// <param name="obj">TObject</param>
		/// <param name="method">Method name</param>
		/// <param name="basetype">Base class</param>
		/// <returns></returns>
		public static bool IsOverride(TObject obj, string method, string basetype)
		{
			// Compares simple type names, not full names; GetMethod throws if the name is
			// overloaded, and a class without a method of that name does not override it.
			MethodInfo info = obj.GetType().GetMethod(method);
			return info != null && info.DeclaringType.Name != basetype;
		}

		/// <summary>
		/// Check if object has a known attribute
		/// </summary>
		/// <param name="typ">type of the attribute</param>
		/// <param name="att">attribute</param>
		/// <param name="inherit">Use inheritance</param>
		/// <returns></returns>
		public static bool HasAttribute(Type typ, Type att, bool inherit)
		{
			return (Attribute.GetCustomAttribute(typ, att, inherit) != null);
		}

		/// <summary>
		/// Get the attribute of a object
		/// </summary>
		/// <param name="typ">type of the attribute</param>
		/// <param name="att">attribute</param>
		/// <param name="inherit">Use inheritance</param>
		/// <returns></returns>
		public static Attribute GetAttribute(Type typ, Type att, bool inherit)
		{
			return Attribute.GetCustomAttribute(typ, att, inherit);
		}

		/// <summary>
		/// Enumerate all the subclasses of the specified class
		/// </summary>
		/// <param name="assembly">Assemble (dll)</param>
		/// <param name="baseType">Base class</param>
		/// <returns></returns>
		public static List<Type> EnumClasses(string assembly, Type baseType)
		{
            // Assembly.Load takes an assembly name, not a file path.
            return EnumClasses(Assembly.Load(assembly), baseType);
		}

		/// <summary>
		/// Enumerate all the subclasses of the specified class
		/// </summary>
		/// <param name="assembly">Assembly</param>
		/// <param name="baseType">Base class</param>
		/// <returns></returns>
		public static List<Type> EnumClasses(Assembly assembly, Type baseType)
		{
            Type[] types = assembly.GetTypes();
            List<Type> classes = new List<Type>();

            foreach (Type type in types)
            {
                // Abstract types and types marked with NoInstanceAttribute on the type itself are
                // excluded; baseType itself is included when it is concrete.
                if (!type.IsAbstract && !HasAttribute(type, typeof(NoInstanceAttribute), false) &&
                    (baseType.IsAssignableFrom(type)))
                    classes.Add(type);
            }
            // Sorted by simple name, so the order is stable no matter what order GetTypes returns.
            classes.Sort(delegate(Type a , Type b) { return string.Compare(a.Name, b.Name); });

			return classes;
		}

		/// <summary>
		/// Get value of a known property of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of property</param>
		/// <returns>The property value</returns>
		public static object GetProperty(object obj, string name)
		{
			// InvokeMember with only GetProperty uses the default binding, so only public instance
			// or static properties are found, and a missing one throws.
			return obj.GetType().InvokeMember(name, BindingFlags.GetProperty, null, obj, null);
		}

		/// <summary>
		/// Set value of known property of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of property</param>
		/// <param name="value">Property value</param>
		public static void SetProperty(object obj, string name, object value)
		{
			obj.GetType().InvokeMember(name, BindingFlags.SetProperty, null, obj, new object[] { value });
		}

		/// <summary>
		/// Get value of a known field of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of field</param>
		/// <returns>The field value</returns>
		public static object GetField(object obj, string name)
		{
		    // GetField(name) finds only public fields; a missing one gives null and then a
		    // NullReferenceException.
		    return obj.GetType().GetField(name).GetValue(obj); 
		}

		/// <summary>
		/// Set value of known field of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of field</param>
		/// <param name="value">Field value</param>
		public static void SetField(object obj, string name, object value)
		{
		    obj.GetType().GetField(name).SetValue(obj, value);
		}

		/// <summary>
		/// Get value of a known field/property of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of field/property</param>
		/// <returns>The field/property value</returns>
		public static object GetMember(object obj, string name)
		{
			// A name that is not a public field is treated as a property, so an unknown name fails
			// in InvokeMember.
			if (IsField(obj, name))
				return GetField(obj, name); 
			else
				return GetProperty(obj, name); 
		}

		/// <summary>
		/// Set value of known field/property of the object
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">Name of field/property</param>
		/// <param name="value">Field/property value</param>
		public static void SetMember(object obj, string name, object value)
		{
			if (IsField(obj, name))
				SetField(obj, name, value);
			else
				SetProperty(obj, name, value); 
		}

		/// <summary>
		/// Check if name is reference to a field or property
		/// </summary>
		/// <param name="obj">The object</param>
		/// <param name="name">The name</param>
		/// <returns></returns>
		public static bool IsField(object obj, string name)
		{
			return (obj.GetType().GetField(name) != null);
		}

        /// <summary>
        /// Check if string is a proper name
        /// </summary>
        /// <param name="identifier">string to check</param>
        /// <returns>true when proper</returns>
        public static bool IsValidIdentifier(string identifier)
        {
            CSharpCodeProvider provider;

            // A new provider is created on each call; it is checked against C# identifier rules
            // and keywords.
            provider = new CSharpCodeProvider();
            return provider.IsValidIdentifier(identifier);
        }
    }
}
