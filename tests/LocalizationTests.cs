/*
 * Tests for Localization, which asks LoadLanguages handlers once for the available locales and
 * placeholder replacements. It then serves messages in the chosen language, saves that choice in
 * PlayerPrefs and falls back when a language isn't registered. The handler is attached in the
 * static constructor, so it is in place before any test starts the single load.
 */
using RalteNex;
using UnityEngine;
using Xunit;

public class LocalizationTests : Scene
{
	/// <summary>
	/// Counts how often the languages were loaded, across all tests of this class.
	/// </summary>
	static int loads;

	static LocalizationTests()
	{
		Localization.LoadLanguages += (sender, e) => {
			loads++;
			e.locales[SystemLanguage.Russian] = new LocalizationInfo { language = SystemLanguage.Russian, code = "ru", title = "Russkiy" };
			e.locales[SystemLanguage.German] = new LocalizationInfo { language = SystemLanguage.German, code = "de", title = "Deutsch" };
			// A localized replacement inserts the message for its key; the plain one inserts its
			// value as written.
			e.replacements.Add(new LocalizationReplacement { template = "%game%", value = "menu.name", isLocalized = true });
			e.replacements.Add(new LocalizationReplacement { template = "%full%", value = "menu.full", isLocalized = true });
			e.replacements.Add(new LocalizationReplacement { template = "%ver%", value = "2.1" });
		};
	}

	[Fact]
	public void MessagesComeFromTheChosenLanguagesResources()
	{
		Application.systemLanguage = SystemLanguage.Ukrainian;
		// Unknown means follow the system language. Ukrainian isn't registered, so Russian is
		// chosen.
		Localization.currentLocale = SystemLanguage.Unknown;
		Assert.Equal(SystemLanguage.Russian, Localization.currentLocale);
		Assert.Equal("Igra", Localization.GetMessage("menu.title"));
		Assert.Equal("Zvuk", Localization.GetMessage("menu.options.sound"));
		Assert.Equal("Dobro pozhalovat v Pingvin", Localization.GetMessage("menu.welcome"));
		Assert.Equal("Ochki: 5", Localization.GetMessageFormat("menu.score", 5));
		Assert.Equal("Pingvin 2.1, 2.1", Localization.GetMessage("menu.about"));
		// A missing key comes back as the key wrapped in a red colour tag, unless a default is
		// supplied.
		Assert.Equal("<color=red>menu.nothing</color>", Localization.GetMessage("menu.nothing"));
		Assert.Equal("none", Localization.GetMessageDefault("menu.nothing", "none"));

		// Labels and text meshes marked as localized treat their text as a key.
		var label = Add<PPTextLabel>(l => { l.startText = "menu.title"; l.isLocalized = true; });
		Assert.Equal("Igra", label.text);
		var text = Add<PPTextMesh>(t => { t.GetComponent<TextMesh>().text = "menu.options.sound"; t.isLocalized = true; });
		Assert.Equal("Zvuk", text.text);
	}

	[Fact]
	public void TheChosenLanguageIsSavedAndAnUnknownOneFallsBack()
	{
		Localization.currentLocale = SystemLanguage.German;
		Assert.Equal("Spiel", Localization.GetMessage("menu.title"));
		// The choice is stored by its code and written through to the PlayerPrefs file.
		Assert.Equal("de", PlayerPrefs.GetString("Language"));
		Assert.Contains("\"de\"", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));

		// An unregistered language falls back to Russian instead of being kept.
		Localization.currentLocale = SystemLanguage.French;
		Assert.Equal(SystemLanguage.Russian, Localization.currentLocale);

		Application.systemLanguage = SystemLanguage.German;
		Localization.currentLocale = SystemLanguage.Unknown;
		Assert.Equal(SystemLanguage.German, Localization.currentLocale);
		// Going back to Unknown deletes the saved key.
		Assert.False(PlayerPrefs.HasKey("Language"));
		Assert.Equal(SystemLanguage.German, Localization.ResolveCode("de"));
		Assert.Equal("Russkiy", Localization.GetLocaleName(SystemLanguage.Russian));
		Assert.Null(Localization.GetLocaleCode(SystemLanguage.English));
	}

	[Fact]
	public void LanguagesLoadOnceAndLateHandlersAreDropped()
	{
		var late = 0;
		Assert.Equal("ru", Localization.GetLocaleCode(SystemLanguage.Russian));
		// A handler added after the first lookup is never called, because languages load only
		// once.
		Localization.LoadLanguages += (sender, e) => late++;
		Assert.Equal("de", Localization.GetLocaleCode(SystemLanguage.German));
		Assert.Equal(1, loads);
		Assert.Equal(0, late);
	}
}
