using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class LocalizationTests
{
	[Fact] // Job 5: texts and buttons show the profile's language; loading another reparses them all; a missing key shows itself.
	public void TextsAndButtonsFollowTheLanguage()
	{
		World.Reset();
		Boot();
		TextMesh label = null, button = null;
		Host.Build(() => {
			label = Make("objective_lbl").AddComponent<TextMesh>();
			label.gameObject.AddComponent<LocalizeText>().text_id = "SURVIVE";
			mUIButton b = Make("retry_bt").AddComponent<mUIButton>();
			b.but_name = "retry_bt";
			b.but_text = "KILL ALL";
			button = Make("retry_bt/button_text").AddComponent<TextMesh>();
		});
		Assert.Equal("SURVIVE", label.text);
		Assert.Equal("KILL ALL", button.text);
		Assert.True(LocalizationManager.LoadLanguage("spanish", true));
		Assert.Equal("SOBREVIVE", label.text);
		Assert.Equal("MÁTALOS A TODOS", button.text);
		// A missing key reads as the key itself.
		Assert.Equal("no_such_key", LocalizationManager.GetText("no_such_key"));
		NoErrors();
	}

	[Fact] // A message id given twice keeps its first translation, and the keys after it keep theirs.
	public void DuplicateIdLeavesTheOtherKeysAligned()
	{
		World.Reset();
		Boot();
		string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Languages", "twice.txt");
		// The id A is given twice; B must still read 3, not slip to the value after it.
		System.IO.File.WriteAllText(file, "msgid \"A\"\nmsgstr \"1\"\nmsgid \"A\"\nmsgstr \"2\"\nmsgid \"B\"\nmsgstr \"3\"\n");
		try { Assert.True(LocalizationManager.LoadLanguage("twice")); }
		finally { System.IO.File.Delete(file); }
		Assert.Equal("1", LocalizationManager.GetText("A"));
		Assert.Equal("3", LocalizationManager.GetText("B"));
		NoErrors();
	}

	[Fact] // An unknown language falls back to English; a text follows a change of its id; the objectives read localized.
	public void UnknownLanguageFallsBackAndTextIdChangesFollow()
	{
		World.Reset();
		Boot();
		LocalizationManager.LoadLanguage("german");
		TextMesh label = null;
		Host.Build(() => {
			label = Make("objective_lbl").AddComponent<TextMesh>();
			label.gameObject.AddComponent<LocalizeText>().text_id = "NO HIT";
		});
		Assert.Equal("OHNE TREFFER", label.text);
		// Loading an unknown language still reports success and shows English.
		Assert.True(LocalizationManager.LoadLanguage("klingon", true));
		Assert.Equal("NO HIT", label.text);
		label.GetComponent<LocalizeText>().text_id = "KILL ALL";
		Host.Step();
		Assert.Equal("KILL ALL", label.text);
		LocalizationManager.LoadLanguage("spanish");
		// A default win condition prints as the text of "SURVIVE" in the language that was loaded.
		Assert.Equal("SOBREVIVE", new GameManager.GameLevelData.LevelWinCondition().ToString());
		NoErrors();
	}
}
}
