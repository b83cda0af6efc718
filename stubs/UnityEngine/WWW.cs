// Stands in for Unity 4's WWW and WWWForm: a web request that completes at once. Every http(s):// request
// goes to the in-process stand-in of the game's server (Sdk/GameServer.cs); no image or bundle ever comes back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public class WWW
	{
		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			string err;
			text = GameServer.Request(url, form == null ? null : form.fields, out err) ?? string.Empty;
			error = err;
			isDone = true;
		}

		public string url { get; private set; }
		public string text { get; private set; }
		/// <summary>Null when the request succeeded.</summary>
		public string error { get; private set; }
		public bool isDone { get; private set; }
		// The server answers text only: there is never an image or a bundle to decode.
		public Texture2D texture { get { return null; } }
		public AssetBundle assetBundle { get { return null; } }
	}
}
