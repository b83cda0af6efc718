// Stands in for the Facebook SDK for Unity 6.x (FB, FBResult, the delegates, Facebook.MiniJSON.Json): a sign-in service
// that never signs in. Init completes; a login, a Graph API call and a feed post answer with an error.
using System.Collections.Generic;
using System.Text.Json;

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	/// <summary>Null when the call succeeded.</summary>
	public string Error { get; private set; }
}

public static class FB
{
	public static bool IsLoggedIn { get { return false; } }

	public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Answer(callback, "Facebook login is not available");
	}

	public static void Logout() { }

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		Answer(callback, "An active access token must be used to query information about the current user.");
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Answer(callback, "User is not logged in");
	}

	static void Answer(FacebookDelegate callback, string error)
	{
		if (callback != null) callback(new FBResult(string.Empty, error));
	}
}

namespace Facebook
{
	public enum HttpMethod { GET }
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
}

namespace Facebook.MiniJSON
{
	/// <summary>JSON to Dictionary&lt;string,object&gt;, List&lt;object&gt;, long/double, string, bool and null.</summary>
	public static class Json
	{
		/// <summary>Null when the text is not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json)) return Value(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Value(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Value(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray()) l.Add(Value(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long n;
					return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
