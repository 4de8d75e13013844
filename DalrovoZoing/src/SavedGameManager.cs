/*
 * Persists a single saved game in the file "Zoing Game.xml" through FileManager. SaveGame writes
 * the SavedGame's string form, GetSavedGame reads and parses it, and DeleteSavedGame removes it.
 * GetSavedGame returns default(SavedGame) when the file is absent or its content throws
 * XmlException. In the parse-failure case it also logs the content and the exception and deletes
 * the file, so the same bad save is not read again.
 */
using System;
using System.Xml;
using Dalrovo.Infrastructure.IO;
using Dalrovo.Zoing.GameUI;

namespace Dalrovo.Zoing
{
   public class SavedGameManager
   {
      public SavedGameManager(FileManager fileManager, ZoingLogger logger)
      {
         _fileManager = fileManager;
         _logger = logger;
         _saveGamePath = _fileManager.GetPathToFile("Zoing Game.xml");
      }

      public void SaveGame(SavedGame savedGame)
      {
         _fileManager.WriteTextFile(_saveGamePath, savedGame.ToString(), false);
      }

      public void DeleteSavedGame()
      {
         _fileManager.FileDelete(_saveGamePath);
      }

      internal SavedGame GetSavedGame()
      {
         SavedGame savedGame = default(SavedGame);
         if (_fileManager.FileExists(_saveGamePath))
         {
            var xml = _fileManager.ReadTextFile(_saveGamePath);
            _logger.LogDebug("Loaded saved game: " + Environment.NewLine + xml, false);
            try
            {
               savedGame = new SavedGame(xml);
            }
            catch (XmlException exception)
            {
               // Logs the raw content first so it is recorded alongside the parse error.
               // Exceptions other than XmlException are not caught here.
               _logger.LogException(new Exception("Saved game: " + Environment.NewLine + xml));
               _logger.LogException(exception);

               this.DeleteSavedGame();
            }
         }

         return savedGame;
      }

      private readonly FileManager _fileManager;
      private readonly ZoingLogger _logger;
      private readonly string _saveGamePath;
   }
}
