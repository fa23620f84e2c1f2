/*
 * Stand-in for Unity's JsonUtility (Newtonsoft.Json with Unity's rules: public and [SerializeField]
 * fields of [Serializable] types, no properties) and WWW/WWWForm (real HTTP through HttpClient,
 * finished on a later frame of the main thread).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class UnityContract : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var fields = new List<MemberInfo>();
				for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
					fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(Engine.IsSerialized));
				return fields;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				var contract = base.CreateContract(objectType);
				var obj = contract as JsonObjectContract;
				if (obj != null && objectType.IsDefined(typeof(SerializableAttribute), false))
				{
					obj.DefaultCreator = () => Activator.CreateInstance(objectType, true);
					obj.DefaultCreatorNonPublic = true;
				}
				return contract;
			}
		}

		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContract(),
			MissingMemberHandling = MissingMemberHandling.Ignore,
			NullValueHandling = NullValueHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default(T);
			var value = JsonConvert.DeserializeObject<T>(json, Settings);
			var receiver = value as ISerializationCallbackReceiver;
			if (receiver != null) receiver.OnAfterDeserialize();
			return value;
		}

		/// <summary>JSON as plain values, as the SDKs hand them out: bool, long (double when too large), double, string, Dictionary&lt;string, object&gt;, List&lt;object&gt;.</summary>
		internal static object Plain(JToken token)
		{
			if (token == null) return null;
			switch (token.Type)
			{
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array:
					return token.Children().Select(Plain).ToList();
				case JTokenType.Integer:
					return ((JValue)token).Value is long ? ((JValue)token).Value : token.Value<double>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.String:
					return token.Value<string>();
				default:
					return null;
			}
		}

		public static string ToJson(object obj)
		{
			var receiver = obj as ISerializationCallbackReceiver;
			if (receiver != null) receiver.OnBeforeSerialize();
			return obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}

	/// <summary>An HTTP request sent at once; its results appear on a later frame of the main thread.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// Requests that run past 30 seconds are cancelled and report "Request timeout" as their
		/// error; Unity's WWW sets no such limit of its own.
		/// </summary>
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		byte[] _bytes;

		public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			string contentType = null;
			foreach (var header in headers ?? new Dictionary<string, string>())
			{
				if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = header.Value;
				else request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
			}
			Send(request);
		}

		async void Send(HttpRequestMessage request)
		{
			string failure = null;
			byte[] body = null;
			try
			{
				using (var response = await Client.SendAsync(request).ConfigureAwait(false))
				{
					body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e is System.Threading.Tasks.TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
			}
			Engine.Post(() =>
			{
				_bytes = body ?? new byte[0];
				error = failure;
				isDone = true;
			});
		}

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get { return _bytes ?? new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : ""; } }

		/// <summary>A texture made from the body; the stand-in does not decode images, so it is a blank one.</summary>
		public Texture2D texture
		{
			get
			{
				var texture = new Texture2D(1, 1);
				texture.name = url;
				texture.LoadImage(bytes);
				return texture;
			}
		}

		public override bool keepWaiting { get { return !isDone; } }

		/// <summary>
		/// Disposing does nothing in this stub: a request already sent still runs to its end and
		/// still fills in its results on a later frame. Unity's WWW aborts an unfinished download
		/// and frees it on Dispose.
		/// </summary>
		public void Dispose() { }

		/// <summary>Escapes as Unity does: UTF-8, spaces as "+".</summary>
		public static string EscapeURL(string s)
		{
			return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
		}
	}
}
