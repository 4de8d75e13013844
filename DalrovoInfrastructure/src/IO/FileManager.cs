/*
 * Routes every storage operation through delegates supplied at construction, so this class holds
 * no file-system code of its own. It adds path building, an append switch and a one-time
 * migration. GetPathToFile puts each name under a "Zoing Files" folder inside the base folder,
 * creating that folder whenever it is missing. The constructor stores all delegates and then runs
 * MigrateOldFiles. That method deletes two old files and, when no Scores.txt exists but a Scores
 * folder does, folds that folder's per-file scores into Scores.txt and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Dalrovo.Infrastructure.IO
{
	public sealed class FileManager
	{
		private readonly Func<string, string> _md5Hasher;
		private readonly Func<string, bool> _directoryExistsChecker;
		private readonly Action<string> _directoryCreator;
		private readonly Action<string> _directoryDeleter;
		private readonly Func<string, string[]> _fileLister;
		private readonly Func<string, bool> _fileExistsChecker;
		private readonly Action<string> _fileDeleter;
		private readonly Action<string, string> _textFileWriter;
		private readonly Func<string, string> _textFileReader;
		private readonly Action<string, string> _textFileAppender;
		private readonly string _baseFolder;

		/// <summary>
		/// The reader parameter comes before the writer and appender, unlike the field order, so
		/// positional callers must follow this order.
		/// </summary>
		public FileManager(Func<string, string> md5Hasher, Func<string, bool> directoryExistsChecker, Action<string> directoryCreator, Action<string> directoryDeleter, Func<string, string[]> fileLister, Func<string, bool> fileExistsChecker, Action<string> fileDeleter, Func<string, string> textFileReader, Action<string, string> textFileWriter, Action<string, string> textFileAppender, string baseFolder)
		{
			_md5Hasher = md5Hasher;
			_directoryExistsChecker = directoryExistsChecker;
			_directoryCreator = directoryCreator;
			_directoryDeleter = directoryDeleter;
			_fileLister = fileLister;
			_fileExistsChecker = fileExistsChecker;
			_fileDeleter = fileDeleter;
			_textFileReader = textFileReader;
			_textFileWriter = textFileWriter;
			_textFileAppender = textFileAppender;
			_baseFolder = baseFolder;

			// Runs after every field is set because migration calls the delegates; any exception a
			// delegate throws here escapes the constructor.
			MigrateOldFiles();
		}

		/// <summary>
		/// Migrates high scores that were stored as separate files in a folder to the single scores file.
		/// </summary>
		private void MigrateOldFiles()
		{
			// Both deletions run on every construction, not only when migrating; a missing file is
			// handled however the deleter delegate handles it.
			FileDelete(GetPathToFile("Log.txt"));
			FileDelete(GetPathToFile("Levels.xml"));

			// If the new high scores file doesn't exist and the old directory does
			if (!FileExists(GetPathToFile("Scores.txt")) && _directoryExistsChecker(GetPathToFile("Scores")))
			{
				// Old file names are looked up here as keys, and the values become the first
				// column of Scores.txt. A file whose name is not a key throws
				// KeyNotFoundException, and two files mapping to one value make Add throw
				// ArgumentException.
				var map = new Dictionary<string, string>
					{
						{ "062210ac33b13452b59b1ba097b80a00", "a193741923ed6d1215693afdc4ba7e7a" },
						{ "292714ff878e7bcb5531e3626d14084a", "52076ced22d6382a0c215dba848603fb" },
						{ "3b233ecc2f2beeac009b65f204676b80", "ecc0b8793bf52818824a5e2108825213" },
						{ "af4a2b7cd45ca5e9f496c65d0bc99723", "df15a562f33c726c05e659697d8275ec" },
						{ "20e72d1c4d16e1136c24bf483c69bab6", "5a436778fb0056f49a9e987623c2b771" },
						{ "fb64e71c663e047387eb5782fc201bff", "5b1bdd6534acaf52f3aa1020efc4780e" },
						{ "04babc810a57cc49d8ae766ac0e1b488", "99b0c15d2c24a9dd03dc78e685380a33" },
						{ "8b1817047dd99c4cf1f1acd95d220fbe", "c542ab2c0505897c91a378c283faf281" },
						{ "a744fd0cf378e05f824a794435551c71", "6f7803728f18affda6339fb55ad11357" },
						{ "8077c9de96d531f28b6dc6af6cb54f56", "f2a72ea7772eca860b92fe70d1e30118" },
						{ "87e07412a3efd4f994f00ffa6a5c68c7", "c1cfde4cb370e6b27bc4a9a6758efc8f" },
						{ "25dc34d8fcca69093323dbb7f5affeff", "e93d4f6dc235f2d675a1403f1af9232e" },
						{ "f2d8d3c99e225c7c7c1a137b6e1aa55c", "42f4a4def68956bc256461e5cb4cc77d" },
						{ "3e9baa200946e5ce209754d6c626a124", "eeb389b92d34f0920b6d1cd2dee65edb" },
						{ "367394ac3944cae5ecab4dc66fc78ec0", "12cc4db7c3b9d65cbf68ff206f48cb23" },
						{ "f539862d22a946565646fbb57cd7e996", "c1d198b37a8bcb5cf1d04cfbee15bf0f" },
						{ "a3861db3a5c690cf33d1e8a1d1526082", "f0a12af6d828efefdda1c14a97cc4ef2" },
						{ "a158c2528bc8e7ebb83bc2578dc0b180", "53fc91cf53e897379adfd27c3749c5ff" },
						{ "d86dc3fb6b17ef820c707d36b90079d1", "3af09bc01b6a36b05a32864fe6118811" },
						{ "6d1f1fdc911e1029c08636f2de7e3134", "fa903b7b1aaa6b72c7b3f1baa79ad027" },
						{ "fc680a61e60ed526f440d2aa77dea660", "82d61b083fe1dd7478fa74431a9aaa99" },
						{ "91db44917a251bb433391feacf24fb13", "7b34f863537d7e221893e5340f36f7a5" },
						{ "4e209d8a21c15fd25c6eee68ddc2ae8e", "781336ed0736f958dc9cc35cd747e0d3" },
						{ "ee4816b948700edc89b7d7ef4e738215", "aa5cb7509d71f2073106387194219ce3" },
						{ "286bb221a05662d49693aec3f7850390", "4a73be47db09f93bdf33cee7d11694d3" },
						{ "debaeaea52fcfefebebbd841272fb79b", "85a162a9036409dc50ad17d7ff2ac9d0" },
						{ "d60113f7cf4ee9945ad4f47c38362677", "439bfce5112676e9cc55d4c0eb6b5f4c" },
						{ "6c1b3a2d4e8dc8fb4bee0eb4d7620316", "21bbed05f6bb0705ef8fbcae05e376d7" },
						{ "101c2454aa273fc23809373e36422dfd", "4d4e366debd0aabc9d46ded3b29f01ca" },
						{ "65e844048a080d040d729e6e2a877795", "6b86a0f98292a8c59338292c2604c9ac" },
						{ "d3d376dad287b8159184f5abc71ab53e", "b13cd43321144cb84b345eb0d196c683" },
						{ "588236e39831b7d41df1a90331a3b887", "3e97187c8ffd37cbc65288e7607911f7" },
						{ "254cd933eee3c41264e73fdddd8e3eb9", "23eb6a0a34c464230b6371ee875ad02e" },
						{ "6c89aa2ff5a0085179833e9f00f2c445", "d855a066fc5f9d84e8d2d902a2a119ac" },
						{ "a298de7565bec93335b332badc969401", "1285d1b9086e475c4c29811c8f6fa4d6" },
						{ "199c98fd29f1b3e2d38cf4f751db3a85", "a473dcc9ff69c6f489cbbd5c5395f573" },
						{ "aff4139288442c2079763892c2a7e697", "ce6464f52347363c263726634c7f78ca" },
						{ "9f250f6829c5cb56f43dd8586ee31d16", "c5a0dda53cf927cf95b8e7e994b2eb91" },
						{ "1efef60520a2796fe65075185e60055d", "34decd8e15a76ea1b5dc2425ceafff6d" },
						{ "330d8ad7c03b122713918057df77f4f5", "5dfc12413850628dd992e9b1526355fd" },
						{ "e792a4e21a960418bf6b9863cb79fb5c", "4a8593e006b0a57e0cb1619e63afa053" },
						{ "2aa46077628650079af211f030387c94", "9d8df262195acc0c0e0daa1c5758a814" },
						{ "d47a88e42132f1b5bb0749a3279975b0", "f5006453c28ce56db0d0f139fd64be87" },
						{ "9f9aa853d278a0b59bd9b2e0e919d9ec", "1ed2650b404a269d15838e8bba05906d" },
						{ "fd895a7f5ae409572166b59167328d32", "43281d385e459bd161cca42e5e01189f" },
						{ "728e22529c65f05d8ba0c9907604344e", "80a54e8781c714881460478541555795" },
						{ "fe4f39e81da77ef3b4ee5ff1e6418aba", "358a3e536b132463698b99023cc745f3" },
						{ "7c4e860a74d3b7d66b569fbcaa9f85a9", "832e50d6b595b7bc17ab677a0aad28de" },
						{ "aaf87cef877c1bb5dc2137627a79f088", "cd78e6dec0a4c07d8c30cc487fe99d11" },
						{ "e001775db7e55aba0be4cac71036f54b", "0d19aeb390fd907acdf8990821c0dc38" },
						{ "bca4d955e6a7d13f075adfbf8164dc44", "f2b87808f3114abf53a3bb643753b0b7" },
						{ "02c51fed3cf44658e0085bd502e4aee9", "5cfdd820dba64e95bb82c0defd1db0cb" },
						{ "7912573e9879fe090a90c1b9a6720275", "9facca96a3dc49e3b3c150023325b116" },
						{ "1ad0ee48ed811744b0febee012b6b954", "c85baea0231e76f3ecba3b5dc1eb38ac" },
						{ "bedccac998f3ab57cf6a8809c9432b11", "3b7d6b4c5b4bc216f3be31a59c524f33" },
						{ "bcb21906b2f56538027b4815b0ed3d18", "4770d737f788c1715e4b7a85e6c8dccf" },
					};

				// Read all the high scores
				var data = new Dictionary<string, int>();
				var folder = GetPathToFile("Scores");

				// All scores are read before anything is written or deleted, so an exception in
				// this loop leaves the Scores folder untouched and Scores.txt absent, and the next
				// construction tries again; once Scores.txt exists, the migration is skipped.
				foreach (var filePath in ListFiles(folder))
				{
					int score;

					// Text that is not an integer, such as an empty file, is skipped, and that
					// score is gone once the folder is deleted.
					if (Int32.TryParse(ReadTextFile(filePath), out score))
					{
						// Each entry is later written as one "value,score" line with the invariant
						// culture, with lines joined by Environment.NewLine and none after the
						// last; a file mapped to key K holding 250 becomes "K,250".
						data.Add(map[Path.GetFileName(filePath)], score);
					}
				}

				// Save them in the new place
				WriteTextFile(
					GetPathToFile("Scores.txt"),
					String.Join(
						Environment.NewLine,
						data.Select(item => item.Key + "," + item.Value.ToString(CultureInfo.InvariantCulture))),
					false);

				// And delete the old directory
				DirectoryDelete(GetPathToFile("Scores"));
			}
		}

		/// <summary>
		/// This method and the five after it pass straight to their delegates, so behaviour on a
		/// missing path, a null argument or a failure is the delegate's.
		/// </summary>
		public void DirectoryDelete(string path)
		{
			_directoryDeleter(path);
		}

		public string[] ListFiles(string path)
		{
			return _fileLister(path);
		}

		/// <summary>
		/// No hashing happens here; the result is whatever md5Hasher returns.
		/// </summary>
		public string GetMD5Hash(string input)
		{
			return _md5Hasher(input);
		}

		public bool FileExists(string fileName)
		{
			return _fileExistsChecker(fileName);
		}

		public void FileDelete(string fileName)
		{
			_fileDeleter(fileName);
		}

		public string ReadTextFile(string fileName)
		{
			return _textFileReader(fileName);
		}

		/// <summary>
		/// append only picks which delegate gets the call, so whether false replaces existing text
		/// is up to the writer delegate.
		/// </summary>
		public void WriteTextFile(string fileName, string text, bool append)
		{
			if (append)
			{
				_textFileAppender(fileName, text);
			}
			else
			{
				_textFileWriter(fileName, text);
			}
		}

		/// <summary>
		/// Every call checks for, and may create, the Zoing Files folder, so even a read or an
		/// existence check can create it. With base folder B, "Scores.txt" gives B\Zoing
		/// Files\Scores.txt on Windows; a rooted fileName makes Path.Combine return it unchanged.
		/// </summary>
		public string GetPathToFile(string fileName)
		{
			var root = GetPathAndEnsureDirectoryExists(_baseFolder, "Zoing Files");

			return Path.Combine(root, fileName);
		}

		private string GetPathAndEnsureDirectoryExists(string parent, string child)
		{
			var result = Path.Combine(parent, child);

			// Only the final child folder is checked; whether missing parents get created is up to
			// the creator delegate.
			if (!_directoryExistsChecker(result))
			{
				_directoryCreator(result);
			}

			return result;
		}
	}
}
