/*
 * Holds the player's stored preferences (id, mute, skin, level number and level filter) plus a
 * block of cloud settings, and resolves asset paths per skin. The constructor sets defaults,
 * overlays whatever Settings.xml holds, writes the file back in a finally block so missing
 * elements get filled in, and then hands UpdateCloudSettings to the injected downloader. That
 * callback replaces the cloud block, rebuilds the experiment manager and saves. Each public setter
 * rewrites the whole file through Save, so every change is persisted at once. Asset paths come
 * from the injected locator once per skin and file pair, then from a cache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dalrovo.Infrastructure.Experiments;
using Dalrovo.Infrastructure.Extensions;
using Dalrovo.Infrastructure.IO;
using Dalrovo.Zoing.UI;
using System;
using System.IO;

namespace Dalrovo.Zoing
{
    public class Settings
    {
        private readonly FileManager _fileManager;
        /// <summary>
        /// Cache of locator results keyed by Path.Combine(skin, fileName). Nothing here removes
        /// entries, so a path once located is reused for the life of the object.
        /// </summary>
        private readonly Dictionary<string, string> _mediaPaths;
        private readonly IEnumerable<string> _skins;
        private readonly Func<string, string> _assetLocator;
        private readonly Func<string, Stream> _assetReader;
        /// <summary>
        /// Root element of the cloud settings, taken either from the local file or from the
        /// downloaded document. It stays null until one of them supplies it, and while it is null
        /// Save writes no cloud block.
        /// </summary>
        private XElement _cloudSettings;
        private string _skin;
        private bool _mute;
        private int _levelNumber;
        private LevelFilter _levelFilter;

        public Settings(FileManager fileManager, IEnumerable<string> skins, Func<string, string> assetLocator, Func<string, Stream> assetReader, Action<string, Action<string>> urlDownloader)
        {
            if (fileManager == null)
                throw new ArgumentNullException("fileManager");

            _fileManager = fileManager;
            // Copied into an array so that later reads of Skins do not re-run a caller's deferred
            // sequence. An empty sequence makes Last() below throw.
            _skins = skins.ToArray();
            _assetLocator = assetLocator;
            _assetReader = assetReader;
            _mediaPaths = new Dictionary<string, string>();

            // A GUID is 16 bytes, which Base64 encodes as 24 characters ending in "=="; stripping
            // the padding leaves a 22-character id. A stored Id element replaces it.
            UniqueId = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("=", String.Empty);
            _mute = false;
            // The default skin is the last one in the list. A skin read from the file is not
            // checked against Skins, unlike a value given to the Skin setter.
            _skin = _skins.Last();

            _levelNumber = 1;
            _levelFilter = LevelFilter.All;
            // An empty manager stands until cloud settings supply experiments.
            ExperimentManager = new ExperimentManager(new Experiment[0]);

            // A file that cannot be read leaves every field at its default.
            try
            {
                // Load settings from file, if present
                string path = fileManager.GetPathToFile("Settings.xml");
                if (fileManager.FileExists(path))
                {
                    XDocument doc = XDocument.Load(path);
                    // Each element is optional; a missing element, or one whose value cannot be
                    // read, keeps the default set above without losing the elements after it.
                    Action<string, Action<XElement>> read = (name, action) => { try { doc.Root.Element(name).Do(action); } catch { } };
                    read("Id", element => UniqueId = element.Value);
                    read("Mute", element => _mute = bool.Parse(element.Value));
                    read("Skin", element => _skin = element.Value);
                    // AsInt32 is given the name Level, which Save writes as an attribute of the
                    // Player element.
                    read("Player", element => _levelNumber = element.AsInt32("Level"));
                    // Enum.Parse expects the enum member's name, which is what Save produces by
                    // passing the enum value to XElement.
                    read("LevelFilter", element => _levelFilter = (LevelFilter)Enum.Parse(typeof(LevelFilter), element.Value));
                    read("CloudSettings",
                        element =>
                        {
                            // If building the manager throws, for example because there is no
                            // Experiments child, the catch inside read swallows it after
                            // _cloudSettings has already been set. The block is then still saved
                            // while the empty manager stays.
                            _cloudSettings = doc.Root.Element("CloudSettings");
                            ExperimentManager = CreateExperimentManager(_cloudSettings.Element("Experiments"));
                        });
                }
            }
            catch { }
            finally
            {
                // Save anything that wasn't updated from file
                Save();
            }

            // The downloaded text is passed to UpdateCloudSettings as the callback argument.
            urlDownloader("https://docs.google.com/a/company.example/uc?authuser=0&id=CLOUD_SETTINGS_FILE_ID&export=download", UpdateCloudSettings);
        }

        private void UpdateCloudSettings(string settings)
        {
            // DTD processing is prohibited and no resolver is set, so the parser loads no DTD or
            // external resource.
            using (var reader = XmlReader.Create(new StringReader(settings), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                _cloudSettings = XDocument.Load(reader).Root;
            // Load throws on malformed text before any field changes, so the previous cloud block
            // and manager stay in place.
            ExperimentManager = CreateExperimentManager(_cloudSettings.Element("Experiments"));
            Save();
        }

        private ExperimentManager CreateExperimentManager(XElement experiments)
        {
            // Each Experiment element supplies a Name attribute and Inactive and Control integers,
            // and each Group child supplies a Name and a Portion. Every experiment receives
            // UniqueId. The query is deferred, so a missing attribute throws wherever it is first
            // enumerated.
            IEnumerable<Experiment> experimentCollection =
                from experiment in experiments.Elements("Experiment")
                let name = experiment.Attribute("Name").Value
                let inactive = experiment.AsInt32("Inactive")
                let control = experiment.AsInt32("Control")
                let groups = from grp in experiment.Elements("Group") select new Tuple<string, int>(grp.Attribute("Name").Value, grp.AsInt32("Portion"))
                select new Experiment(UniqueId, name, inactive, control, groups);

            return new ExperimentManager(experimentCollection);
        }

        public string UniqueId { get; private set; }

        public int LevelNumber
        {
            get { return _levelNumber; }
            set
            {
                _levelNumber = value;
                Save();
            }
        }

        private ExperimentManager ExperimentManager { set; get; }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                Save();
            }
        }

        public LevelFilter LevelFilter
        {
            get { return _levelFilter; }
            set
            {
                _levelFilter = value;
                Save();
            }
        }

        public IEnumerable<string> Skins { get { return _skins; } }

        public string Skin
        {
            get { return _skin; }
            set
            {
                // Only names in Skins are accepted. An unknown name throws before anything changes
                // or is saved.
                if (!Skins.Contains(value))
                    throw new ArgumentOutOfRangeException("value", "The given skin does not exist.");

                _skin = value;
                Save();
            }
        }

        /// <summary>
        /// Rebuilds the document from current property values and overwrites Settings.xml. Any
        /// element not written here, apart from the cloud block, is dropped from the file.
        /// </summary>
        private void Save()
        {
            var settings = new XDocument(
                new XElement("Settings",
                    new XElement("Id", UniqueId),
                    new XElement("Mute", Mute),
                    new XElement("Skin", Skin),
                    new XElement("LevelFilter", LevelFilter),
                    new XElement("Player",
                        new XAttribute("Level", LevelNumber))));

            if (_cloudSettings != null)
                settings.Root.Add(_cloudSettings);

            _fileManager.WriteTextFile(_fileManager.GetPathToFile("Settings.xml"), settings.ToString(), false);
        }

        public string GetTextAsset(string skin, string fileName)
        {
            // The StreamReader takes ownership of the stream and disposes it when the using block
            // ends.
            var source = _assetReader(GetPathToAsset(skin, fileName));
            using (var reader = new StreamReader(source))
                return reader.ReadToEnd();
        }

        public string GetPathToAsset(string skin, string fileName)
        {
            string key = Path.Combine(skin, fileName);
            string pathToAsset;

            // The first request for a pair calls the locator and caches its answer. Later requests
            // return the cached path without asking the locator again.
            if (!_mediaPaths.TryGetValue(key, out pathToAsset))
            {
                pathToAsset = _assetLocator(key);
                _mediaPaths.Add(key, pathToAsset);
            }

            return pathToAsset;
        }
    }
}
