/*
 * Wraps Json.NET so JSON follows JsonUtility's field rules. Both calls share one settings object:
 * its resolver picks the fields, and its value providers replace nulls on output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Zalrania.Utils.Tools
{
	public static class JsonUtils
	{
		/// <summary>
		/// Replace makes incoming lists and objects overwrite field initializers instead of adding
		/// to them. DateParseHandling.None keeps date-like strings such as updated as plain
		/// strings.
		/// </summary>
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			Formatting = Formatting.None,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			FloatFormatHandling = FloatFormatHandling.Symbol
		};

		public static T Deserialize<T>(string json)
		{
			// Null or empty input gives default(T), which is null for classes, without calling
			// Json.NET.
			if (string.IsNullOrEmpty(json)) return default(T);
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj, settings);
		}

		// Same members as JsonUtility: public fields and [SerializeField] fields, no properties; null strings, lists and [Serializable] objects written empty.
		private class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				// Walks from the type up through its bases, inserting each level's fields in
				// front, so base fields come first: with B deriving from A, A's fields are
				// followed by B's.
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
				{
					List<MemberInfo> own = new List<MemberInfo>();
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						// readonly and [NonSerialized] fields are skipped; private fields count
						// only with [SerializeField].
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
						if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) own.Add(f);
					}
					members.InsertRange(0, own);
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// Forced readable and writable so private [SerializeField] fields are read and set
				// too.
				property.Readable = true;
				property.Writable = true;
				property.ValueProvider = new EmptyForNullProvider(property.ValueProvider, property.PropertyType);
				return property;
			}
		}

		private class EmptyForNullProvider : IValueProvider
		{
			private readonly IValueProvider inner;
			private readonly Type type;

			public EmptyForNullProvider(IValueProvider inner, Type type)
			{
				this.inner = inner;
				this.type = type;
			}

			public void SetValue(object target, object value)
			{
				// Setting values while reading JSON passes straight through; only GetValue
				// substitutes empties.
				inner.SetValue(target, value);
			}

			public object GetValue(object target)
			{
				object value = inner.GetValue(target);
				if (value != null) return value;
				if (type == typeof(string)) return string.Empty;
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
				// Only a [Serializable] class outside System namespaces gets a fresh instance,
				// built even through a non-public constructor. A null ModelDescriptor field, for
				// example, is written as an object whose strings are all empty.
				if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System")) return Activator.CreateInstance(type, true);
				return null;
			}
		}
	}
}
