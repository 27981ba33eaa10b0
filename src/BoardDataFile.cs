/*
 * Reads and writes the text files behind board levels, tutorials, the map playlist and several
 * game-wide data tables, all under one storage root. The constructor derives a two-letter
 * subfolder and an info-file name from the game type and kind, and the path methods join these to
 * the root from FindBaseDirName, with level files under "bd/", tutorials under "tut/" and map
 * files under "map". Methods that act on the current level read m_boardData and mostly return
 * false, null or nothing while it is unset; LoadBoardData replaces it on success. Missing files
 * give null, false or empty results; some methods catch and log I/O exceptions, while others, such
 * as Save and Rename, let them propagate.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class BoardDataFile
{
        /// <summary>
        /// Used for level, tutorial and playlist files; the extension checks below compare with it
        /// by exact, case-sensitive string equality, so a file ending in ".TXT" is not listed.
        /// </summary>
        public const string FILE_EXTENSION = ".txt";
    
        /// <summary>
        /// Used for the info, intro, ending and data-table files; it holds the same value as
        /// FILE_EXTENSION.
        /// </summary>
        public const string TEXT_FILE_EXTENSION = ".txt";

        /// <summary>
        /// Intro and ending files live in the map directory, while the base names that follow sit
        /// directly in the storage root.
        /// </summary>
        public const string MAP_INTRO_FILE_NAME = "intro";

        public const string MAP_ENDING_FILE_NAME = "ending";

        public const string LIFE_BY_LEVEL_MIN = "LifeByLevelMinutes";

        public const string RUBY_FACTORS_BY_LEVEL = "RubyFactorsByLevel";

        public const string INVENTORIES_BY_LEVEL = "InventoriesByLevel";

        public const string GOODS = "Goods";

        public const string TOOL_TIP_FILE_NAME = "Tooltip";

        public const string TRANSLATIONS = "Translations";

        /// <summary>
        /// Set to true in the constructor and not changed by any method here; exposed read-only
        /// through allowEdit.
        /// </summary>
        protected bool m_allowEdit;

        /// <summary>
        /// The level that Save, Rename, HasTutorial, LoadTutorial and SaveTutorial act on; while it
        /// is null those methods do nothing and return false or null where they have a result.
        /// </summary>
        protected BoardData m_boardData;

        /// <summary>
        /// Two uppercase letters, the first letter of the GameType name followed by that of the
        /// GameKind name; type and kind pairs with the same initials share one folder.
        /// </summary>
        protected string m_dirName;

        /// <summary>
        /// Cache for FindBaseDirName; null until its first call.
        /// </summary>
        protected string m_baseDirName;

        /// <summary>
        /// "_info_" followed by the same two letters in lowercase; GetSavedLevelNames skips files
        /// with this prefix so the info file in the level folder is not listed as a level.
        /// </summary>
        protected string m_infoFileName;

        public BoardDataFile(GameType type, GameKind kind)
            : base()
        {
            m_allowEdit = true;
            // Both names depend only on type and kind, and every path method needs them, so they
            // are set here once.
            SetDirName(type, kind);
            SetInfoFileName(type, kind);
        }

        protected void SetDirName(GameType type, GameKind kind)
        {
            m_dirName = string.Format("{0}{1}", type.ToString().Substring(0, 1).ToUpper(), kind.ToString().Substring(0, 1).ToUpper());
        }

        protected void SetInfoFileName(GameType type, GameKind kind)
        {
            m_infoFileName = string.Format("_info_{0}{1}", type.ToString().Substring(0, 1).ToLower(), kind.ToString().Substring(0, 1).ToLower());
        }

        public BoardData boardData
        {
            get
            {
                return m_boardData;
            }
            set
            {
                m_boardData = value;
            }
        }

        public bool allowEdit
        {
            get
            {
                return m_allowEdit;
            }
        }

        protected string FindBaseDirName()
        {
            // Resolved once and cached. The folder is the external storage root plus "ColorLines",
            // created on first use. If it cannot be created, the app's persistentDataPath is used
            // instead, so every path built below shares one root for the life of this object.
            if (m_baseDirName == null)
            {
                // Asks Android, through its Java API, for the external storage directory;
                // getCanonicalPath returns that path with links resolved.
                var jc1 = new AndroidJavaClass("android.os.Environment");
                var sdcard = jc1.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
                string path = sdcard.Call<string>("getCanonicalPath");
                var dir = new DirectoryInfo(Path.Combine(path, "ColorLines"));
                if (!dir.Exists)
                {
                    try
                    {
                        dir.Create();
                        // DirectoryInfo caches its state, so without Refresh the Exists check
                        // below would still report false after a successful Create and the
                        // fallback would be taken.
                        dir.Refresh();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (dir.Exists)
                {
                    m_baseDirName = dir.FullName;
                }
                if (m_baseDirName == null)
                {
                    m_baseDirName = Application.persistentDataPath;
                }
            }
            return m_baseDirName;
        }

        public virtual string GetBoardDataDir()
        {
            // No trailing slash, so callers add "/" before a file name; GetBoardDataBaseDir ends
            // with one so that a full name such as "AB/level1" can be appended directly.
            return FindBaseDirName() + "/bd/" + m_dirName;
        }

        public virtual string GetBoardDataBaseDir()
        {
            return FindBaseDirName() + "/bd/";
        }

        /// <summary>
        /// Level info text is kept in the same folder as the level files.
        /// </summary>
        public virtual string GetLevelTextDir()
        {
            return GetBoardDataDir();
        }

        protected virtual string GetTutorialBaseDir()
        {
            // Tutorial base folder, with a trailing slash, that TutorialExists, RenameTutorial and
            // CopyTutorial join full names or file names to directly.
            return FindBaseDirName() + "/tut/";
        }

        public virtual string GetTutorialDir()
        {
            return GetTutorialBaseDir() + m_dirName;
        }

        public virtual string GetMapDir()
        {
            return FindBaseDirName() + "/map";
        }

        /// <summary>
        /// A level's file name is its name plus ".txt", e.g. "level1" gives "level1.txt".
        /// </summary>
        protected virtual string GetBoardDataFileName(string levelName)
        {
            return levelName + FILE_EXTENSION;
        }

        public bool BoardDataExists()
        {
            if (m_boardData == null)
            {
                return false;
            }
            // Checks the file named after the current board inside this game's level folder.
            return BoardDataExists(m_boardData.name);
        }

        public virtual bool BoardDataExists(string name)
        {
            return File.Exists(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
        }

        public virtual void RenameInPlayList(string oldName, string newName)
        {
            // In editor mode the map model keeps the playlist and is renamed there; otherwise the
            // playlist file is edited directly, and nothing happens when that file is absent or
            // unreadable.
            MapModel mapModel = CommonSpace.instance.mapModel;
            if (mapModel != null && mapModel.isEditorMode)
            {
                mapModel.RenameInPlayList(oldName, newName);
            }
            else
            {
                string playList = LoadPlayList();
                if (playList != null)
                {
                    // Only whole names are replaced: a name ends at a line break or a '>'.
                    playList = Regex.Replace(playList, "(?<![^\n>])" + Regex.Escape(oldName) + "(?![^\r\n>])", newName);
                    // The pattern also requires the name to start at the beginning of the text or
                    // right after '\n' or '>', and accepts '\r' as an end, so renaming "a1" to
                    // "b2" turns "a1>xa1\r\n" into "b2>xa1\r\n".
                    SavePlayList(playList);
                }
            }
        }

        /// <summary>
        /// Returns without action when no board is loaded; the names are joined to the tutorial
        /// base folder, and a missing source file is ignored.
        /// </summary>
        public virtual void RenameTutorial(string oldName, string newName)
        {
            if (m_boardData == null)
            {
                return;
            }
            string dirName = GetTutorialBaseDir();
            string oldFilePath = dirName + "/" + GetBoardDataFileName(oldName);
            string newFilePath = dirName + "/" + GetBoardDataFileName(newName);
            if (File.Exists(oldFilePath))
            {
                // File.Move throws when the destination exists, so an existing tutorial under the
                // new name is deleted first and replaced.
                if (File.Exists(newFilePath))
                {
                    File.Delete(newFilePath);
                }
                File.Move(oldFilePath, newFilePath);
            }
        }

        /// <summary>
        /// Writes the current board's contents, not the old file's, to the new name in the "bd/"
        /// folder, then deletes the old file; if the write throws, the delete is not reached and
        /// the old file stays, and saved stays unchanged.
        /// </summary>
        public virtual void Rename(string oldName, string newName)
        {
            if (m_boardData == null)
            {
                return;
            }
            string dirName = GetBoardDataBaseDir();
            Directory.CreateDirectory(dirName);
            File.WriteAllText(dirName + "/" + GetBoardDataFileName(newName), m_boardData.GetString());
            string oldFilePath = dirName + "/" + GetBoardDataFileName(oldName);
            if (File.Exists(oldFilePath))
            {
                File.Delete(oldFilePath);
            }
            m_boardData.saved = true;
        }

        /// <summary>
        /// Copies the tutorial file to the new name, replacing any existing one; a missing source
        /// is ignored.
        /// </summary>
        public virtual void CopyTutorial(string oldName, string newName)
        {
            if (m_boardData == null)
            {
                return;
            }
            string dirName = GetTutorialBaseDir();
            string oldFilePath = dirName + "/" + GetBoardDataFileName(oldName);
            string newFilePath = dirName + "/" + GetBoardDataFileName(newName);
            if (File.Exists(oldFilePath))
            {
                File.Copy(oldFilePath, newFilePath, true /* overwrite */);
            }
        }

        /// <summary>
        /// Writes the current board to its own name in this game's level folder, creating the
        /// folder if needed; saved is set only after the write returns, since a failed write throws
        /// past it.
        /// </summary>
        public virtual void Save()
        {
            if (m_boardData == null)
            {
                return;
            }
            string dirName = GetBoardDataDir();
            Directory.CreateDirectory(dirName);
            File.WriteAllText(dirName + "/" + GetBoardDataFileName(m_boardData.name), m_boardData.GetString());
            m_boardData.saved = true;
        }

        /// <summary>
        /// Lists the .txt files of this game's level folder, skipping info files and dropping the
        /// extension; "level1.txt" gives "level1", or "AB/level1" with isFullName. A missing folder
        /// gives an empty list, and the order is whatever GetFiles returns, which is not guaranteed
        /// to be sorted.
        /// </summary>
        public virtual IList<string> GetSavedLevelNames(bool isFullName)
        {
            string dirName1 = m_dirName + "/";
            IList<string> fileNames = new List<string>();
            string path = GetBoardDataDir();
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                FileInfo[] fileInfos = dir.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (fileInfo.Extension == FILE_EXTENSION)
                    {
                        string name = fileInfo.Name;
                        if (name.StartsWith("_info_"))
                        {
                            continue;
                        }
                        name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
                        if (isFullName)
                        {
                            name = dirName1 + name;
                        }
                        fileNames.Add(name);
                    }
                }
            }
            return fileNames;
        }

        public virtual IList<string> GetSavedLevelFullNames()
        {
            return GetSavedLevelNames(true /* isFullName*/);
        }

        /// <summary>
        /// Like the full-name level list but for the tutorial folder, as a set of "XX/name" entries
        /// and without skipping "_info_" files.
        /// </summary>
        public virtual HashSet<string> GetSavedTutorialFullNamesSet()
        {
            HashSet<string> setTut = new HashSet<string>();
            string dirName1 = m_dirName + "/";
            string path = GetTutorialDir();
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                FileInfo[] fileInfos = dir.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (fileInfo.Extension == FILE_EXTENSION)
                    {
                        string name = fileInfo.Name;
                        name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
                        setTut.Add(dirName1 + name);
                    }
                }
            }
            return setTut;
        }

        /// <summary>
        /// Same as the previous method but with bare names and no folder prefix.
        /// </summary>
        public virtual HashSet<string> GetSavedTutorialNamesSet()
        {
            HashSet<string> setTut = new HashSet<string>();
            string path = GetTutorialDir();
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                FileInfo[] fileInfos = dir.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (fileInfo.Extension == FILE_EXTENSION)
                    {
                        string name = fileInfo.Name;
                        name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
                        setTut.Add(name);
                    }
                }
            }
            return setTut;
        }
    
        /// <summary>
        /// Bare level names, without the folder prefix, copied into an array.
        /// </summary>
        public string[] GetSavedLevelNamesArray()
        {
            return new List<string>(GetSavedLevelNames(false)).ToArray();
        }

        /// <summary>
        /// Takes a full name relative to "bd/", such as "AB/level1", the form
        /// GetSavedLevelFullNames returns; gives null when the file does not exist.
        /// </summary>
        public virtual string LoadLevelDataRaw(string levelFullName)
        {
            string text = null;
            var fileInfo = new FileInfo(GetBoardDataBaseDir() + levelFullName + FILE_EXTENSION);
            if (fileInfo.Exists)
            {
                var reader = fileInfo.OpenText();
                text = reader.ReadToEnd();
                reader.Close();
            }
            return text;
        }

        /// <summary>
        /// On success a new BoardData named after the given name replaces the current one; when the
        /// file is missing the current board is kept and false is returned.
        /// </summary>
        public virtual bool LoadBoardData(string name)
        {
            bool loaded = false;
            if (BoardDataExists(name))
            {
                var fileInfo = new FileInfo(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
                var reader = fileInfo.OpenText();
                string text = reader.ReadToEnd();
                reader.Close();
                m_boardData = new BoardData(name);
                m_boardData.FromString(text);
                loaded = true;
            }
            return loaded;
        }

        /// <summary>
        /// Returns null both when the playlist file is missing and when reading it fails; failures
        /// are logged.
        /// </summary>
        public virtual string LoadPlayList()
        {
            string ret = null;
            string fileName = GetMapDir() + "/playlist" + FILE_EXTENSION;
            if (File.Exists(fileName))
            {
                try
                {
                    ret = File.ReadAllText(fileName);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return ret;
        }     

        /// <summary>
        /// Creates the map folder if needed; returns false, after logging, when creating or writing
        /// fails.
        /// </summary>
        public virtual bool SavePlayList(string playList)
        {
            try
            {
                string dirName = GetMapDir();
                Directory.CreateDirectory(dirName);
                string fileName = dirName + "/playlist" + FILE_EXTENSION;
                File.WriteAllText(fileName, playList);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return false;
        }

        public virtual bool HasTutorial()
        {
            if (m_boardData == null)
            {
                return false;
            }
            return File.Exists(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
        }

        /// <summary>
        /// Takes a full name relative to "tut/", as in the sets from GetSavedTutorialFullNamesSet.
        /// </summary>
        public virtual bool TutorialExists(string levelFullName)
        {
            return File.Exists(GetTutorialBaseDir() + levelFullName + FILE_EXTENSION);
        }

        /// <summary>
        /// Null when no board is loaded, when the current board has no tutorial file, or when
        /// reading fails.
        /// </summary>
        public virtual string LoadTutorial()
        {
            if (m_boardData == null)
            {
                return null;
            }
            string ret = null;
            string fileName = GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name);
            if (File.Exists(fileName))
            {
                try
                {
                    ret = File.ReadAllText(fileName);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return ret;
        }     

        /// <summary>
        /// A null tutorial deletes the current board's tutorial file, which File.Delete allows even
        /// when it is absent; other text replaces the file. Returns false when no board is loaded
        /// or an I/O error is logged.
        /// </summary>
        public virtual bool SaveTutorial(string tutorial)
        {
            if (m_boardData == null)
            {
                return false;
            }
            try
            {
                string dirName = GetTutorialDir();
                Directory.CreateDirectory(dirName);
                string fileName = GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name);
                if (tutorial == null)
                {
                    File.Delete(fileName);
                }
                else
                {
                    File.WriteAllText(fileName, tutorial);
                }
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// True only when the level text folder and this game's info file both exist.
        /// </summary>
        public virtual bool LevelTextExists(string name)
        {
            string dirName = GetLevelTextDir();
            var info = new DirectoryInfo(dirName);
            if (!info.Exists)
            {
                return false;
            }
            var fileInfo = new FileInfo(dirName + "/" + m_infoFileName + TEXT_FILE_EXTENSION);
            return fileInfo.Exists;
        }

        /// <summary>
        /// Finds this level's section in the info file through ParseInfoFile, falling back to its
        /// "default" section.
        /// </summary>
        public virtual string LoadLevelText(string name)
        {
            string text = null;
            if (LevelTextExists(name))
            {
                var fileInfo = new FileInfo(GetLevelTextDir() + "/" + m_infoFileName + TEXT_FILE_EXTENSION);
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    text = ParseInfoFile(reader.ReadToEnd(), name);
                }
            }
            return text;
        }

        /// <summary>
        /// The text is split on "###" into alternating titles and bodies, so
        /// "default###Hi###L1###Go" gives ["default","Hi","L1","Go"]; name "L1" returns "Go", while
        /// "L2" finds no title and returns the default "Hi". Titles, bodies and the name are
        /// trimmed before use.
        /// </summary>
        protected virtual string ParseInfoFile(string text, string name)
        {
            Regex regex = new Regex("###");
            string[] infoArray = regex.Split(text);
            name = name.Trim();
            const string defaultTitle = "default";
            string defaultText = null;
            string levelText = null;

            // Steps by two so that i always points at a title and i + 1 at its body.
            for (int i = 0; i < infoArray.Length; i = i+2)
            {
                string title = infoArray[i].Trim();
                // The null check keeps the first "default" section if several exist.
                if (defaultText == null && title == defaultTitle && i + 1 < infoArray.Length)
                {
                    defaultText = infoArray[i+1].Trim();
                }
                if (title == name)                
                {
                    // A matching title that is the last piece has no body, leaving levelText null
                    // so the default is used; the scan stops at the first match either way.
                    if (i + 1 < infoArray.Length)
                    {
                        levelText = infoArray[i+1].Trim();
                    }
                    break;
                }
            }
            if (levelText == null && defaultText != null)
            {
                levelText = defaultText;
            }

            return levelText;
        }

        /// <summary>
        /// Returns the intro split into its "###"-separated parts, untrimmed, or null when the file
        /// is missing.
        /// </summary>
        public virtual string[] LoadMapIntro()
        {
            string[] information = null;
            string filePath = GetMapDir() + "/" + MAP_INTRO_FILE_NAME + TEXT_FILE_EXTENSION;
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    information = ParseMapIntro(reader.ReadToEnd());
                }
            }
            return information;
        }

        /// <summary>
        /// Parsed the same way as the intro file.
        /// </summary>
        public virtual string[] LoadMapEnding()
        {
            string[] data = null;
            string filePath = GetMapDir() + "/" + MAP_ENDING_FILE_NAME + TEXT_FILE_EXTENSION;
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    data = ParseMapIntro(reader.ReadToEnd());
                }
            }
            return data;
        }

        /// <summary>
        /// Splits on the literal "###": "a###b" gives ["a","b"], "a######b" gives ["a","","b"], and
        /// empty text gives one empty string.
        /// </summary>
        protected virtual string[] ParseMapIntro(string text)
        {
            Regex regex = new Regex("###");
            string[] infoArray = regex.Split(text);
            return infoArray;
        }

        /// <summary>
        /// Returns the file's raw text or null when it is missing; read errors are not caught here.
        /// </summary>
        public virtual string LoadRubyFactorsByLevel()
        {
            string data = null;
            var fileInfo = new FileInfo(FindBaseDirName() + "/" + RUBY_FACTORS_BY_LEVEL + TEXT_FILE_EXTENSION);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    data = reader.ReadToEnd();
                }
            }
            return data;
        }

        /// <summary>
        /// Same handling as the ruby factors file.
        /// </summary>
        public virtual string LoadInventoriesByLevel()
        {
            string data = null;
            var fileInfo = new FileInfo(FindBaseDirName() + "/" + INVENTORIES_BY_LEVEL + TEXT_FILE_EXTENSION);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    data = reader.ReadToEnd();
                }
            }
            return data;
        }

        /// <summary>
        /// Split into "###"-separated parts like the map intro, or null when the file is missing.
        /// </summary>
        public virtual string[] LoadGoods()
        {
            string[] information = null;
            var fileInfo = new FileInfo(FindBaseDirName() + "/" + GOODS + TEXT_FILE_EXTENSION);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText()) 
                {
                    information = ParseGoods(reader.ReadToEnd());
                }
            }
            return information;
        }

        protected virtual string[] ParseGoods(string text)
        {
            Regex regex = new Regex("###");
            string[] infoArray = regex.Split(text);
            return infoArray;
        }

        /// <summary>
        /// The tooltip file uses the same title and body format as the info file, so an unknown
        /// name gets the "default" section, or null if there is none.
        /// </summary>
        public virtual string LoadToolTipText(string name)
        {
            string text = null;
            var fileInfo = new FileInfo(FindBaseDirName() + "/" + TOOL_TIP_FILE_NAME + TEXT_FILE_EXTENSION);
            if (fileInfo.Exists)
            {
                using (StreamReader reader = fileInfo.OpenText())
                {
                    text = ParseInfoFile(reader.ReadToEnd(), name);
                }
            }
            return text;
        }

        /// <summary>
        /// Goes through LoadFile, which, unlike the table loaders above, catches and logs read
        /// errors.
        /// </summary>
        public virtual string LoadTranslations()
        {
            return LoadFile(FindBaseDirName() + "/" + TRANSLATIONS + TEXT_FILE_EXTENSION);
        }

        public virtual string LoadLifeByLevelMin()
        {
            return LoadFile(FindBaseDirName() + "/" + LIFE_BY_LEVEL_MIN + TEXT_FILE_EXTENSION);
        }

        /// <summary>
        /// Null when the file is missing or reading it fails; the using block closes the reader
        /// even when ReadToEnd throws.
        /// </summary>
        private string LoadFile(string fileName)
        {
            string text = null;
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                try
                {
                    using (StreamReader reader = fileInfo.OpenText())
                    {
                        text = reader.ReadToEnd();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return text;
        }

}
