/*
 * Serves localized strings by dotted id for the current language. On first use, the language table
 * comes from a configuration asset in Resources and from LoadLanguages subscribers, and English is
 * added when the table stays empty. The current locale comes from the saved Language preference or
 * the system language, and setting it clears every loaded string. A message id's first segment
 * names a JSON resource in the locale's folder, which is loaded on first request and flattened
 * into keys joined by dots. Configured templates found in a message are replaced before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using LitJson;

namespace RalteNex
{
	public class LoadLocalesEventArgs:EventArgs
	{
		public LoadLocalesEventArgs (Dictionary<SystemLanguage, LocalizationInfo> locales, List<LocalizationReplacement> replacements)
		{
			this.locales = locales;
			this.replacements = replacements;
		}

		public Dictionary<SystemLanguage, LocalizationInfo> locales { get; private set; }

		public List<LocalizationReplacement> replacements { get; private set; }
	}

	public static class Localization
	{
		const SystemLanguage DefaultLanguage = SystemLanguage.English;

		/// <summary>
		/// Handlers added after the languages are loaded are dropped, because OnLoadLanguages
		/// invokes the subscribers once and then discards them.
		/// </summary>
		public static event EventHandler<LoadLocalesEventArgs> LoadLanguages {
			add {
				if (_languagesInternal != null)
					return;
				_loadLanguages += value;
			}
			remove { _loadLanguages -= value; }
		}

		static Dictionary<SystemLanguage, LocalizationInfo> _languagesInternal;

		static List<LocalizationReplacement> _replacementsInternal;

		public static SystemLanguage currentLocale {
			get {
				// An empty or unknown saved code resolves to Unknown, and the setter then follows
				// the system language without saving it.
				if (_currentLocale == SystemLanguage.Unknown)
					currentLocale = ResolveCode (PlayerPrefs.GetString ("Language"));
				return _currentLocale;
			}
			set {
				var saving = true;
				// Unknown means follow the system language: any saved choice is deleted and
				// nothing new is saved.
				if (value == SystemLanguage.Unknown) {
					value = GetSystemLanguage ();
					if (PlayerPrefs.HasKey ("Language")) {
						PlayerPrefs.DeleteKey ("Language");
						PlayerPrefs.Save ();
					}
					saving = false;
				}

				LocalizationInfo info;
				// Fallback order is the requested language, then English, then the first entry the
				// dictionary enumerates. Example: a Ukrainian system maps to Russian, and without
				// a Russian entry the locale becomes English.
				if (!languages.TryGetValue (value, out info)) {
					value = DefaultLanguage;
					if (!languages.TryGetValue (value, out info) && languages.Count > 0) {
						foreach (var pair in languages) {
							value = pair.Key;
							info = pair.Value;
							break;
						}
					}
				}

				// The same locale returns early, unless an explicit choice of it is not yet saved.
				if (_currentLocale == value && (!saving || PlayerPrefs.GetString ("Language") == info.code))
					return;

				_currentLocale = value;
				if (info == null) {
					_currentLocale = SystemLanguage.Unknown;

					_localePath = "Localization/";
					Clear ();
					return;
				}

				// Example: the code en gives the folder Localization/en/, and clearing makes
				// messages reload from it.
				_localePath = "Localization/" + info.code + "/";
				Clear ();

				if (!saving)
					return;
				PlayerPrefs.SetString ("Language", info.code);
				PlayerPrefs.Save ();
			}
		}

		static Dictionary<SystemLanguage, LocalizationInfo> languages {
			get { return _languagesInternal ?? OnLoadLanguages (); }
		}

		static SystemLanguage _currentLocale = SystemLanguage.Unknown;
		/// <summary>
		/// Resource names already attempted for the current locale, found or not.
		/// </summary>
		static List<string> _loaded = new List<string> (10);
		static Dictionary<string, string> _resources = new Dictionary<string, string> ();
		static string _localePath;
		static EventHandler<LoadLocalesEventArgs> _loadLanguages;
		static string _resourceSuffix;

		public static SystemLanguage ResolveCode (string code)
		{
			if (string.IsNullOrEmpty (code))
				return SystemLanguage.Unknown;
			foreach (var pair in languages) {
				if (pair.Value.code == code) {
					return pair.Key;
				}
			}
			return SystemLanguage.Unknown;
		}

		public static string GetLocaleCode (SystemLanguage language)
		{
			LocalizationInfo info;
			if (!languages.TryGetValue (language, out info))
				return null;

			return info.code;
		}

		public static string GetLocaleName (SystemLanguage language)
		{
			LocalizationInfo info;
			if (!languages.TryGetValue (language, out info))
				return null;

			return info.title;
		}

		public static bool TryGetMessage (string id, out string message)
		{
			// Reading currentLocale also resolves it on the first call.
			if (currentLocale == SystemLanguage.Unknown) {
				message = null;
				return false;
			}

			// Example: for menu.title.play the resource menu is loaded once and its stored key is
			// menu.title.play. Every stored key contains a dot, so an id without one never
			// matches.
			var firstDot = id.IndexOf ('.');
			if (firstDot >= 0)
				Load (id, firstDot);
			if (_resources.TryGetValue (id, out message)) {
				// The first pass only looks for any template, so a message without one is returned
				// without building a new string.
				if (_replacementsInternal.Count > 0) {
					var containsReplacements = false;
					for (int i = 0; i < _replacementsInternal.Count; i++) {
						if (message.IndexOf (_replacementsInternal [i].template) >= 0) {
							containsReplacements = true;
							break;
						}
					}
					if (containsReplacements) {
						var sb = new StringBuilder (message);
						for (int i = 0; i < _replacementsInternal.Count; i++) {
							var r = _replacementsInternal [i];
							// Only the templates that the message holds are resolved.
							// Localized replacement values are resolved recursively through
							// GetMessage. A template whose value contains that same template would
							// recurse without end.
							if (message.IndexOf (r.template) >= 0)
								sb.Replace (r.template, r.isLocalized ? GetMessage (r.value) : r.value);
						}
						message = sb.ToString ();
					}
				}
				return true;
			}
			message = null;
			return false;
		}

		public static string GetMessageDefault (string id, string defaultMessage = null)
		{
			if (currentLocale == SystemLanguage.Unknown)
				return null;
			string message;
			if (!TryGetMessage (id, out message))
				return defaultMessage;
			return message;
		}

		public static string GetMessage (string id)
		{
			if (currentLocale == SystemLanguage.Unknown)
				return null;
			string message;
			if (!TryGetMessage (id, out message))
				return "<color=red>" + id + "</color>";
			return message;
		}

		public static string GetMessageFormat (string id, object arg0)
		{
			var pattern = GetMessage (id);
			// A null or empty pattern is returned unchanged; placeholders that do not fit the
			// arguments make string.Format throw FormatException.
			if (string.IsNullOrEmpty (pattern))
				return pattern;
			return string.Format (pattern, arg0);
		}

		public static string GetMessageFormat (string id, object arg0, object arg1)
		{
			var pattern = GetMessage (id);
			if (string.IsNullOrEmpty (pattern))
				return pattern;
			return string.Format (pattern, arg0, arg1);
		}

		public static string GetMessageFormat (string id, object arg0, object arg1, object arg2)
		{
			var pattern = GetMessage (id);
			if (string.IsNullOrEmpty (pattern))
				return pattern;
			return string.Format (pattern, arg0, arg1, arg2);
		}

		public static string GetMessageFormat (string id, params object[] args)
		{
			var pattern = GetMessage (id);
			if (string.IsNullOrEmpty (pattern))
				return pattern;
			return string.Format (pattern, args);
		}

		public static void Load (string resource)
		{
			// Treats the whole string as one resource name, without splitting at a dot.
			Load (resource, resource.Length);
		}

		public static void Clear ()
		{
			// The locale and its folder stay; only the strings and the record of loaded files are
			// dropped.
			_loaded.Clear ();
			_resources.Clear ();
		}

		static Dictionary<SystemLanguage, LocalizationInfo> OnLoadLanguages ()
		{
			if (_languagesInternal != null)
				return _languagesInternal;
			// Without a configuration asset the suffix stays .json; with one, useJsonTxtExtension
			// set to false removes it.
			_resourceSuffix = ".json";
			var cfg =
				Resources.Load ("Configuration/PPLocalizationConfiguration", typeof (LocalizationConfiguration)) as LocalizationConfiguration;

			if (cfg != null) {
				if (cfg.replacements != null)
					_replacementsInternal = new List<LocalizationReplacement> (cfg.replacements);

				if (cfg.locales != null) {
					_languagesInternal = new Dictionary<SystemLanguage, LocalizationInfo> (cfg.locales.Length);
					for (int i = 0; i < cfg.locales.Length; i++) {
						if (cfg.locales [i] == null)
							continue;
						// Null entries are skipped, and a later entry for the same language
						// replaces an earlier one.
						languages [cfg.locales [i].language] = cfg.locales [i];
					}
				}

				if (!cfg.useJsonTxtExtension)
					_resourceSuffix = null;
			}

			if (_languagesInternal == null)
				_languagesInternal = new Dictionary<SystemLanguage, LocalizationInfo> ();
			if (_replacementsInternal == null)
				_replacementsInternal = new List<LocalizationReplacement> ();

			if (_loadLanguages != null) {
				// Subscribers get the live dictionary and list and may add to them; they run only
				// this once.
				_loadLanguages (null, new LoadLocalesEventArgs (_languagesInternal, _replacementsInternal));
				_loadLanguages = null;
			}

			// Guarantees at least one language, so the currentLocale fallback finds an entry.
			if (_languagesInternal.Count == 0) {
				_languagesInternal [DefaultLanguage] = new LocalizationInfo () {
					language = DefaultLanguage,
					code = "en",
					title = "English"
				};
			}

			return _languagesInternal;
		}

		static SystemLanguage GetSystemLanguage ()
		{
			var systemLanguage = Application.systemLanguage;
			// Belarusian and Ukrainian systems both use the Russian locale.
			if (systemLanguage == SystemLanguage.Belarusian || systemLanguage == SystemLanguage.Ukrainian)
				systemLanguage = SystemLanguage.Russian;
			return systemLanguage;
		}

		static void Load (string resource, int len)
		{
			// A resource counts as loaded when a recorded name has the requested length and starts
			// the id. Example: after menu is loaded, menu.title gives len 4 and returns here.
			for (int i = _loaded.Count - 1; i >= 0; i--) {
				var loaded = _loaded [i];
				if (loaded.Length == len && resource.StartsWith (loaded))
					return;
			}

			if (len < resource.Length)
				resource = resource.Remove (len);

			// Recorded before loading, so a missing asset warns only once until Clear.
			_loaded.Add (resource);

			var path = _localePath + resource + _resourceSuffix;

			var txt = (TextAsset)Resources.Load (path);

			if (txt == null) {
				Debug.LogWarning ("Asset " + _localePath + resource + _resourceSuffix + " not found");
				return;
			}

			var reader = new JsonReader (txt.text);
			reader.Read ();
			// A file whose first token is not an object loads nothing, though its name stays
			// recorded.
			if (reader.Token == JsonToken.ObjectStart)
				LoadObject (reader, resource);

			Resources.UnloadAsset (txt);
		}

		/// <summary>
		/// Recursive: each nested object extends the prefix. Example: {"a":{"b":"x"}} in resource
		/// menu stores menu.a.b as x. Values other than strings and objects throw
		/// InvalidOperationException.
		/// </summary>
		static void LoadObject (JsonReader reader, string prefix)
		{
			while (reader.Read ()) {
				if (reader.Token == JsonToken.ObjectEnd)
					return;

				if (reader.Token != JsonToken.PropertyName)
					throw new InvalidOperationException (reader.Token + " is not expected");

				var propertyName = prefix + "." + (string)reader.Value;

				if (!reader.Read ())
					throw new InvalidOperationException ("Property value  is expected");
				if (reader.Token == JsonToken.ObjectStart)
					LoadObject (reader, propertyName);
				else if (reader.Token == JsonToken.String)
					_resources [propertyName] = (string)reader.Value;
				else
					throw new InvalidOperationException (reader.Token + " is not expected");
			}
		}
	}

	public class LocalizedTextAttribute:PropertyAttribute
	{
	}

	public class LocalizationConfiguration:ScriptableObject
	{
		public LocalizationInfo[] locales;

		public LocalizationReplacement[] replacements;

		public bool useJsonTxtExtension = true;
	}

	[Serializable]
	public class LocalizationInfo
	{
		public SystemLanguage language;
		public string code;
		public string title;
	}

	[Serializable]
	public class LocalizationReplacement
	{
		public string template;
		public string value;
		/// <summary>
		/// When true, value is a message id resolved through GetMessage rather than literal text.
		/// </summary>
		public bool isLocalized;
	}
}
