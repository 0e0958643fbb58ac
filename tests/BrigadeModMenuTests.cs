/*
 * xUnit checks of the menu library the mod builds on: translations read from a text file in the
 * config folder, the keybind registry, opening the game's tabs, and pages built from
 * MelonPreferences entries. Some tests drive a World with the same command words that Host reads,
 * others build only the game screen or a Page. Lang, Keybinds and Menu are static and shared
 * between tests, so the checks compare against versions read at the start of each test rather than
 * against fixed numbers.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BrigadeModMenu;
using MelonLoader;
using TMPro;
using UnityEngine;
using Xunit;

namespace RebindControls.Tests
{
    public class BrigadeModMenuTests
    {
        /// <summary>
        /// Sets the file's write time, optionally a few seconds ahead, so a second file written
        /// within the same second still has a later time than the first. The 4 s step of the clock
        /// lets the next look-up get past the wait before the file is read again.
        /// </summary>
        private static void Translate(string lines, int secondsLater = 0)
        {
            string path = Path.Combine(Paths.ConfigPath, "BrigadeModMenu.Translation.txt");
            File.WriteAllText(path, lines);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(secondsLater));
            Time.unscaledTime += 4f;
        }

        [Fact]
        public void B1_TheListShowsTheTranslationInAFontThatHasIt()
        {
            // Opens the Controls tab and runs two frames, so the list exists before the
            // translation is written.
            var world = World.Start(null, "tab Controls", "frames 2");
            int version = Lang.Version;
            Translate("# Russian\nIn Missions=В миссиях\nPress a key… {0}=Нажмите клавишу… {0}\n");

            // The translated header appears in the list, and the version rises by exactly one for
            // the new file.
            Assert.Contains("\nВ миссиях\n", world.Do("frames 31", "show kb"));
            Assert.Equal(version + 1, Lang.Version);
            // Clicking the Emote row's first cell starts listening, and the countdown text uses
            // the translated format with 5 filled in.
            Assert.Contains("Нажмите клавишу… 5 | E~", world.Do("click kb 0 Emote", "frames 1", "show kb"));
            var header = Resources.FindObjectsOfTypeAll<TMP_Text>().First(t => t.text == "В миссиях");
            // Cyrillic is missing from GameFont, which holds only ASCII, so the translated header
            // moves to WideFont, while the untranslated Ping keeps GameFont.
            Assert.Equal("WideFont", header.font.name);
            Assert.Equal("GameFont", Resources.FindObjectsOfTypeAll<TMP_Text>().First(t => t.text == "Ping").font.name);
        }

        [Fact]
        public void Lang_KeepsTheInputWithoutAFittingTranslation_AndReadsAChangedFile()
        {
            new World();
            // The file holds a line whose placeholders don't match its key, one with an empty key,
            // one with no equals sign and one starting with #.
            Translate("Ready {0}=Prêt {1}\n=Nothing\nno equals sign\n#Ping=Nope\n");

            Assert.Equal("Ping", Lang.T("Ping"));
            Assert.Null(Lang.T(null));
            Assert.Equal("", Lang.T(""));
            Assert.Equal("Ready 7", Lang.F("Ready {0}", 7));

            int version = Lang.Version;
            Translate("Ping=Пинг\n", secondsLater: 5);
            Assert.Equal("Пинг", Lang.T("Ping"));
            Assert.Equal(version + 1, Lang.Version);
            // Looked at again only after a few seconds.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "BrigadeModMenu.Translation.txt"), "Ping=Later\n");
            Assert.Equal("Пинг", Lang.T("Ping"));
        }

        [Fact]
        public void T1_TranslatorReachesLangByReflection()
        {
            new World();
            Translate("Pause=Pausa\nQuick Stats={0} / {1}\n");

            Assert.Equal("Pausa", Translator.T("Pause"));
            Assert.Equal("Ping", Translator.T("Ping"));
            // The translation needs two arguments and only one is given, so the text comes back
            // untranslated.
            Assert.Equal("Quick Stats", Translator.FormatText("Quick Stats", 1));
            Assert.Equal(Lang.Version, Translator.Version);
        }

        [Fact]
        public void B2_KeybindsAreAddedInOrderAndSuspendedWhileListening()
        {
            var world = World.Start(null, "tab Controls", "frames 2");
            int version = Keybinds.Version;
            // A keybind with no ModName and no label is still accepted, and each Add raises the
            // version by one.
            Keybinds.Add(new Keybind { ModId = "OtherMod", Id = "zoom", DefaultKeyboard = "<Keyboard>/z" });

            Assert.Equal(version + 1, Keybinds.Version);
            // Keybinds come back in the order they were added: the two Host added at start, then
            // this one.
            Assert.Equal(new[] { "photo", "hud", "zoom" }, Keybinds.All().Select(k => k.Id));
            Assert.Equal("Z", Keybinds.DisplayName("<Keyboard>/z"));
            Assert.Null(Keybinds.DisplayName("<Joystick>/trigger"));
            // Clicking a cell starts listening, which suspends keybinds until a key is taken.
            world.Do("click kb 0 Pause", "frames 1");
            Assert.True(Keybinds.Suspended);
            world.Do("press <Keyboard>/k", "frames 1");
            Assert.False(Keybinds.Suspended);
        }

        [Fact]
        public void B3_OpenTabClicksTheGamesTab()
        {
            new World();
            SettingsPanel settings = Game.Load("Video");

            // OpenTab shows only the Audio panel and hides the other two.
            Assert.True(Menu.OpenTab("Audio"));
            Assert.Equal(new[] { false, true, false }, settings.subPanels.Select(s => s.Panel.activeSelf));
            // OpenTab gives false for a tab that does not exist and for a settings screen that is
            // inactive.
            Assert.False(Menu.OpenTab("Gameplay"));
            settings.gameObject.SetActive(false);
            Assert.False(Menu.OpenTab("Video"));
            Menu.HideCategory("RebindControls");
            Assert.Contains("RebindControls", Menu.HiddenCategories);
        }

        [Fact]
        public void B4_EntriesReadTheirDisplayNameEachTime()
        {
            var page = new Page();
            var volume = new MelonPreferences_Entry { DisplayName = "Volume", Raw = 5 };
            // The null entry adds no row, and the second row takes its label from the given
            // function.
            page.Entry(volume).Entry(volume, () => "Given").Entry((MelonPreferences_Entry)null);
            volume.DisplayName = "Loudness";
            // Renaming the entry after it was added changes its row, because the label is read
            // each time.
            Assert.Equal(new[] { "Loudness", "Given" }, page.Rows.Select(r => r.Label()));

            var category = new MelonPreferences_Category { Identifier = "Sound" };
            category.Entries.Add(new MelonPreferences_Entry { DisplayName = "Music", Raw = true });
            category.Entries.Add(new MelonPreferences_Entry { DisplayName = "Secret", IsHidden = true, Raw = 1 });
            category.Entries.Add(new MelonPreferences_Entry { DisplayName = "Voices", Raw = 0.5f });
            var sound = new Page().Category(category);
            // The hidden entry gets no row, values keep their original types, and building a page
            // from a category puts that category in HiddenCategories.
            Assert.Equal(new[] { "Music", "Voices" }, sound.Rows.Select(r => r.Label()));
            Assert.Equal(new IConvertible[] { true, 0.5f }, sound.Rows.Select(r => r.Value));
            Assert.Contains("Sound", Menu.HiddenCategories);
        }
    }
}
