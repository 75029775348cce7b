// Stand-in for Unity's UnityEngine.JsonUtility (engine not rebuilt): Unity's field rules (public or [SerializeField], [Serializable] nested types) over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static partial class JsonUtility
	{
		sealed class UnityFieldResolver : DefaultContractResolver
		{
			protected override JsonContract CreateContract(Type t)
			{
				if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsArray || IsList(t) || Nullable.GetUnderlyingType(t) != null)
					return base.CreateContract(t);
				return CreateObjectContract(t);
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms)
			{
				var result = new List<JsonProperty>();
				foreach (var f in Fields(type))
				{
					var p = CreateProperty(f, ms);
					p.PropertyName = f.Name;
					p.Ignored = false;
					p.Readable = p.Writable = true;
					p.ValueProvider = new Filler(f);
					result.Add(p);
				}
				return result;
			}
		}

		// on writing, null strings, lists and [Serializable] objects come out empty, as Unity writes them
		sealed class Filler : IValueProvider
		{
			readonly FieldInfo m_Field;
			public Filler(FieldInfo f) { m_Field = f; }
			public void SetValue(object target, object value) { m_Field.SetValue(target, value); }
			public object GetValue(object target)
			{
				object v = m_Field.GetValue(target);
				if (v != null) return v;
				Type t = m_Field.FieldType;
				if (t == typeof(string)) return "";
				if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
				if (IsList(t)) return Activator.CreateInstance(t);
				if (t != m_Field.DeclaringType && IsSerializableClass(t)) return Activator.CreateInstance(t, true);
				return null;
			}
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static bool IsSerializableClass(Type t) { return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"); }

		static bool Supported(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && Supported(t.GetElementType());
			if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && Supported(e); }
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
			return IsSerializableClass(t);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
			foreach (var t in chain)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (Supported(f.FieldType)) yield return f;
				}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldResolver(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			FloatFormatHandling = FloatFormatHandling.Symbol,
			Error = (s, e) => e.ErrorContext.Handled = true,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
				JsonSerializer.Create(s_Settings).Serialize(w, obj);
			return sw.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			// A null type throws here even for empty JSON, whereas Unity returns null for empty
			// JSON before it checks the type.
			if (type == null) throw new ArgumentNullException(nameof(type));
			// Unity also rejects abstract types with this ArgumentException, but this stub does
			// not.
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			// Empty JSON gives a struct's default value here, whereas Unity returns null, so
			// Unity's FromJson<T> throws for a struct type.
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			var token = Parse(json);
			object target = Activator.CreateInstance(type, true);
			Populate(token, target);
			return target;
		}

		static JObject Parse(string json)
		{
			JToken token;
			try
			{
				using (var r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				{
					token = JToken.ReadFrom(r);
					while (r.Read())
						if (r.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after the JSON value.");
				}
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			if (!(token is JObject o)) throw new ArgumentException("JSON must represent an object type.");
			return o;
		}

		static void Populate(JObject token, object target)
		{
			using (var r = token.CreateReader())
				JsonSerializer.Create(s_Settings).Populate(r, target);
		}
	}
}
