using UnityEngine;
using System.IO;
using System.Collections.Generic;

//Class that takes care of the Localization (translation to different languages)
/// <summary>
/// Localization manager.
/// </summary>
public class LocalizationManager : MonoBehaviour {
	private static LocalizationManager _instance;
	
	/// <summary>
	/// The text table.
	/// </summary>
	static Dictionary<string, string> textTable;

	/// <summary>
	/// Instance this instance
	/// </summary>
	/// <returns></returns>
	static LocalizationManager Instance() {
		// Outside play mode no component is added, so this can return null.
		if ( !_instance ) {
			_instance = FindObjectOfType( typeof( LocalizationManager ) ) as LocalizationManager;
			if ( !_instance && Application.isPlaying ) {
				_instance = GameManager.GetManagerObject().AddComponent<LocalizationManager>();
			}
		}
		
		return _instance;
	}
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns></returns>
	public static LocalizationManager GetInstance() {
		return Instance();
	}
	/// <summary>
	/// Determines whether a language file with the specified filename exists.
	/// </summary>
	/// <param name='filename'>
	/// Filename.
	/// </param>
	public static bool HasLanguage( string filename ) {
		string filePath = "Languages/" + filename;

		TextAsset textAsset = ( TextAsset ) Resources.Load( filePath, typeof( TextAsset ) );
		return textAsset != null;
	}

	/// <summary>
	/// Loads the language.
	/// </summary>
	/// <param name='filename'>
	/// Filename.
	/// </param>
	/// <param name='should_refresh'>
	/// Should refresh.
	/// </param>
	public static bool LoadLanguage( string filename, bool should_refresh = false ) {
		GetInstance();
		// A null filename clears the table, so GetText falls back to returning keys.
		if ( filename == null ) {
			textTable = null;
			return false;
		}

		string filePath = "Languages/" + filename;

		TextAsset textAsset = ( TextAsset ) Resources.Load( filePath, typeof( TextAsset ) );
		// Falls back to english. Returns false only if neither file exists, and the current table
		// is then kept.
		if ( textAsset == null ) {
			filePath = "Languages/english";
			textAsset = ( TextAsset ) Resources.Load( filePath, typeof( TextAsset ) );
			if ( textAsset == null ) {
				return false;
			}
		}

		if ( textTable == null ) {
			textTable = new Dictionary<string, string>();
		}
		textTable.Clear();

		StringReader sr = new StringReader( textAsset.text );
		string id = null;
		string translated = null;


		string line = sr.ReadLine();
		while ( line != null ) {
			if ( line.StartsWith( "msgid \"" ) ) {
				// Strips the prefix and the final character. Example: msgid "Hi" (10 chars) gives
				// Substring(7, 2) = Hi. Only single-line entries are read.
				id = line.Substring( 7, line.Length - 8 );
			} else if ( line.StartsWith( "msgstr \"" ) ) {
				translated = line.Substring( 8, line.Length - 9 );
			}

			// A pair is stored once both parts are seen. For duplicate ids the first one wins.
			if ( id != null && translated != null ) {
				if ( textTable.ContainsKey( id ) ) {
					Debug.LogWarning( ":LOCALIZATION MANAGER: try to duplicate key: " + id );
				} else {
					textTable.Add( id, translated );
				}
				translated = null;
				id = null;
			}
			line = sr.ReadLine();
		}
		sr.Close();

		// Refreshes text already on screen with the new table.
		if ( should_refresh ) {
			mUIButton.ReparseAllButtonText();
			LocalizeText.DoAllLocalization();
		}

		return true;
	}

	/// <summary>
	/// Gets the text.
	/// </summary>
	/// <returns>
	/// The text.
	/// </returns>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static string GetText( string key ) {
		GetInstance();
		string text = key;
		if ( !string.IsNullOrEmpty( key ) && textTable != null ) {
			// Ids are stored with a literal backslash-n, so real newlines in the key are escaped
			// before lookup and restored in the translation.
			text = key.Replace( "\n", "\\n" );
			if ( textTable.ContainsKey( text ) ) {
				string translation = textTable[ text ];

				if ( !string.IsNullOrEmpty( translation ) && translation.Length > 0 ) {
					translation = translation.Replace( "\\n", "\n" );
					text = translation;
				}
			} else {
				text = null;
			}

		} else {
			// A missing id or a null table returns the key itself. A null or empty key returns
			// null, and an empty translation returns the escaped key.
			text = null;
		}
		if ( text == null && !string.IsNullOrEmpty( key ) ) {
			return key;
		}
		return text;
	}
}
