using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Translations of the app's English texts. The table of a language is
/// Resources/Localizations/&lt;lang&gt;.txt: one "English text&lt;TAB&gt;translation" per line, with
/// newlines inside a text written as \n. English needs no table.
/// </summary>
public static class LocalizationText {

	/// <summary>
	/// Keys of texts that are looked up in code rather than found in the scene.
	/// </summary>
	public static class Keys {
		public const string MILES = "miles";
	}

	private static volatile string language = "en";
	private static volatile Dictionary<string, string> table = new Dictionary<string, string>();

	public static string Language {
		get { return language; }
	}

	public static string GetLanguage() {
		return language;
	}

	/// <summary>
	/// Switches to lang (e.g. "de") and loads its table; a language without a table translates
	/// nothing.
	/// </summary>
	public static void SetLanguage( string lang ) {
		lang = String.IsNullOrEmpty( lang ) ? "en" : lang.Trim();
		var loaded = new Dictionary<string, string>();
		if ( lang != "en" ) {
			TextAsset asset = Resources.Load<TextAsset>( "Localizations/" + lang );
			if ( asset == null ) {
				Debug.Log( "No translation table for language \"" + lang + "\"" );
			} else {
				foreach ( string line in asset.text.Split( '\n' ) ) {
					int tab = line.IndexOf( '\t' );
					if ( tab <= 0 ) {
						continue;
					}
					loaded[ unescape( line.Substring( 0, tab ) ).Trim() ] = unescape( line.Substring( tab + 1 ).TrimEnd( '\r' ) );
				}
			}
		}
		table = loaded;
		language = lang;
	}

	/// <summary>
	/// The translation of an English text, the text itself in English, or null when there is none.
	/// </summary>
	public static string GetText( string english ) {
		if ( english == null ) {
			return null;
		}
		if ( language == "en" ) {
			return english;
		}
		string translated;
		return table.TryGetValue( english.Trim(), out translated ) ? translated : null;
	}

	/// <summary>
	/// The translation of key, or key itself when there is none.
	/// </summary>
	public static string GetTextOrKey( string key ) {
		return GetText( key ) ?? key;
	}

	private static string unescape( string s ) {
		return s.Replace( "\\n", "\n" );
	}
}
