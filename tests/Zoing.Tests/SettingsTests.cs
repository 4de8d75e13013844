/*
 * These tests check that Settings writes its fields to Settings.xml in a scratch folder as soon as
 * it is constructed. They check that a new instance over the same folder reads those fields back,
 * and that a bad value or an unparseable file falls back to defaults. They also check that a
 * downloaded cloud document sets up experiments and is stored for offline use. Every test passes
 * Settings a file manager from ScratchFolder and a download delegate. Where that delegate invokes
 * its callback, it does so inside the constructor call, so results are observable as soon as
 * construction returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dalrovo.Infrastructure.Experiments;
using Dalrovo.Zoing;
using Dalrovo.Zoing.UI;
using Xunit;

namespace Zoing.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The tests expect Neon, the second entry, as the default skin, and any name outside this
        /// list is refused.
        /// </summary>
        private static readonly string[] Skins = { "Plain", "Neon" };

        /// <summary>
        /// The tests expect Ads to resolve to its only group, Many, and Speed, which has no groups,
        /// to resolve to control.
        /// </summary>
        private const string Cloud = "<CloudSettings><Experiments>" +
                                     "<Experiment Name='Ads' Inactive='0' Control='0'><Group Name='Many' Portion='5' /></Experiment>" +
                                     "<Experiment Name='Speed' Inactive='0' Control='3' />" +
                                     "</Experiments></CloudSettings>";

        [Fact]
        public void SettingsStartWithDefaultsAndKeepEveryChange()
        {
            using var scratch = new ScratchFolder();
            var settings = Create(scratch);
            // No setter has run yet, so this file comes from the constructor alone, and the silent
            // downloader from Create leaves no CloudSettings element.
            var saved = XElement.Load(scratch.PathOf("Settings.xml"));
            Assert.Equal(22, saved.Element("Id").Value.Length);
            Assert.Equal("false", saved.Element("Mute").Value);
            Assert.Equal("Neon", saved.Element("Skin").Value);
            Assert.Equal("All", saved.Element("LevelFilter").Value);
            Assert.Equal("1", saved.Element("Player").Attribute("Level").Value);
            Assert.Null(saved.Element("CloudSettings"));

            // No explicit save follows, so the fresh instance below shows that each setter writes
            // the file itself.
            settings.Mute = true;
            settings.Skin = "Plain";
            settings.LevelFilter = LevelFilter.TwoStars;
            settings.LevelNumber = 3;

            var again = Create(scratch);
            Assert.Equal(settings.UniqueId, again.UniqueId);
            Assert.True(again.Mute);
            Assert.Equal("Plain", again.Skin);
            Assert.Equal(LevelFilter.TwoStars, again.LevelFilter);
            Assert.Equal(3, again.LevelNumber);
        }

        [Fact]
        public void UnknownSkinIsRefusedAndBadFilesFallBackToDefaults()
        {
            using var scratch = new ScratchFolder();
            var settings = Create(scratch);
            var before = File.ReadAllText(scratch.PathOf("Settings.xml"));
            // A refused skin changes neither the property nor a single byte of the file.
            Assert.Throws<ArgumentOutOfRangeException>(() => settings.Skin = "Missing");
            Assert.Equal("Neon", settings.Skin);
            Assert.Equal(before, File.ReadAllText(scratch.PathOf("Settings.xml")));

            // Without any skin there is no default.
            Assert.Throws<InvalidOperationException>(() => new Settings(scratch.CreateFileManager(), new string[0], null, null, (url, callback) => { }));

            // A bad value keeps only its own default: the fields before and after it are kept,
            // and the file is written again whole.
            File.WriteAllText(scratch.PathOf("Settings.xml"), "<Settings><Id>kept</Id><Mute>yes</Mute><Skin>Plain</Skin></Settings>");
            // The value yes is not read as true, so Mute takes its default while Id and Skin
            // survive.
            var partly = Create(scratch);
            Assert.Equal("kept", partly.UniqueId);
            Assert.False(partly.Mute);
            Assert.Equal("Plain", partly.Skin);

            // A file that is not XML at all is replaced by one holding every default, as the Skin
            // check below confirms.
            File.WriteAllText(scratch.PathOf("Settings.xml"), "not xml");
            Assert.Equal(LevelFilter.All, Create(scratch).LevelFilter);
            Assert.Equal("Neon", XElement.Load(scratch.PathOf("Settings.xml")).Element("Skin").Value);
        }

        [Fact]
        public void DownloadedCloudSettingsSetUpExperimentsAndAreReadBack()
        {
            using var scratch = new ScratchFolder();
            string requested = null;
            // The delegate captures the requested URL and answers at once with the Cloud document.
            var settings = new Settings(scratch.CreateFileManager(), Skins, null, null, (url, callback) =>
            {
                requested = url;
                callback(Cloud);
            });

            Assert.StartsWith("https://", requested);
            Assert.Equal(new Dictionary<string, string> { ["Ads"] = "Many", ["Speed"] = "control" }, Experiments(settings));
            // The downloaded document is stored unchanged inside the settings file.
            Assert.True(XNode.DeepEquals(XElement.Parse(Cloud), XElement.Load(scratch.PathOf("Settings.xml")).Element("CloudSettings")));

            // Offline, the stored copy sets the experiments up again and is kept.
            var offline = Create(scratch);
            Assert.Equal(new Dictionary<string, string> { ["Ads"] = "Many", ["Speed"] = "control" }, Experiments(offline));
            Assert.NotNull(XElement.Load(scratch.PathOf("Settings.xml")).Element("CloudSettings"));
        }

        /// <summary>
        /// One case carries a DTD and expects XmlException, and the other repeats an experiment
        /// name and expects ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("<!DOCTYPE CloudSettings [<!ENTITY x 'y'>]><CloudSettings><Experiments /></CloudSettings>", typeof(XmlException))]
        [InlineData("<CloudSettings><Experiments><Experiment Name='A' Inactive='1' Control='0' /><Experiment Name='A' Inactive='1' Control='0' /></Experiments></CloudSettings>", typeof(ArgumentException))]
        public void BadCloudDocumentThrowsAndKeepsTheStoredOne(string document, Type expected)
        {
            using var scratch = new ScratchFolder();
            // This first instance stores a good cloud document that the failing download must not
            // overwrite.
            new Settings(scratch.CreateFileManager(), Skins, null, null, (url, callback) => callback(Cloud));

            // The exception escapes the constructor, so it is captured here rather than through
            // Assert.Throws.
            var exception = Record.Exception(() => new Settings(scratch.CreateFileManager(), Skins, null, null, (url, callback) => callback(document)));

            Assert.IsType(expected, exception);
            Assert.True(XNode.DeepEquals(XElement.Parse(Cloud), XElement.Load(scratch.PathOf("Settings.xml")).Element("CloudSettings")));
        }

        /// <summary>
        /// The delegate never calls back, which leaves each instance offline with only what is
        /// already on disk.
        /// </summary>
        private static Settings Create(ScratchFolder scratch)
        {
            return new Settings(scratch.CreateFileManager(), Skins, null, null, (url, callback) => { });
        }

        private static Dictionary<string, string> Experiments(Settings settings)
        {
            // The manager and its _experiments dictionary are read through App.Field, and each
            // experiment is reduced to its outcome name by Privates.Outcome.
            var manager = (ExperimentManager)App.Field(settings, "ExperimentManager");
            return ((Dictionary<string, Experiment>)App.Field(manager, "_experiments")).ToDictionary(pair => pair.Key, pair => Privates.Outcome(pair.Value));
        }
    }
}
