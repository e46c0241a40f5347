/*
 * Keeps the game's loaded content in one dictionary per kind, keyed by ids passed through
 * ToLowerLazy, and resolves file names against a static, ordered list of directory and zip
 * archives read from content.txt. LoadContentArchiveList must run before FileExits or
 * GetFileStream, because both loop over ContentArchiveList without a null check. Entries are
 * registered through the Create methods and source files through AddDataFile. Init then prepares
 * parts, items, Spine data and sounds. The Reload methods empty one category and hand this
 * instance back to DataLoader.LoadDataFile to fill it again, while Clear disposes textures and
 * frees sound samples.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Sound;
using SyreVel.JnG;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using SyreVel.Font.BMFont;

namespace SyreVel
{
    /// <summary>
    /// One instance holds one set of content. GameCore.GlobalContent is another instance, and
    /// ReloadAtlas falls back to it when the atlas's owner does not hold the texture.
    /// </summary>
    public class GameContent
    {
        /// <summary>
        /// List of all loaded archives 
        /// </summary>
        public static List<ContentArchive> ContentArchiveList;

        /// <summary>
        /// Basic atlas for item icons
        /// </summary>
        public SpriteAtlas DefaultItemIconAtlas;

        internal Dictionary<string, PartData> PartDatas { get; private set; }
        internal Dictionary<string, ParticleEmitterData> ParticleEmitterDatas { get; private set; }

        /// <summary>
        /// Hashed hero device data
        /// </summary>
        private Dictionary<string, HeroItemData> _itemDatas { get; set; }

        /// <summary>
        /// Hashed bitmap fonts
        /// </summary>
        private Dictionary<string, BitmapFont> _fonts;

        /// <summary>
        /// Hashed sprite atlases
        /// </summary>
        private Dictionary<string, SpriteAtlas> _atlases;

        /// <summary>
        /// Hashed textures
        /// </summary>
        private Dictionary<string, Texture2D> _textures;

        /// <summary>
        /// Hashed Spine data
        /// </summary>
        private Dictionary<string, SpineData> _spineDatas;

        /// <summary>
        /// Hashed bezier paths
        /// </summary>
        private Dictionary<string, BezierPath> _bezierPaths;

        /// <summary>
        /// Hashed sounds
        /// </summary>
        private Dictionary<string, SoundData> _sounds;

        /// <summary>
        /// Loaded BMFonts
        /// </summary>
        private Dictionary<string, BMFont> _bmFonts;

        /// <summary>
        /// All loaded data file
        /// </summary>
        private HashSet<string> _dataFiles;

        public GameContent()
        {
            // Every dictionary is created here, so the lookup methods never meet a null
            // collection.
            _dataFiles = new HashSet<string>();
            PartDatas = new Dictionary<string, PartData>();
            _itemDatas = new Dictionary<string, HeroItemData>();
            _fonts = new Dictionary<string, BitmapFont>();
            _atlases = new Dictionary<string, SpriteAtlas>();
            _textures = new Dictionary<string, Texture2D>();
            _spineDatas = new Dictionary<string, SpineData>();
            ParticleEmitterDatas = new Dictionary<string, ParticleEmitterData>();
            _bezierPaths = new Dictionary<string, BezierPath>();
            _sounds = new Dictionary<string, SoundData>();
            _bmFonts = new Dictionary<string, BMFont>();
        }

        internal void Clear()
        {
            PartDatas.Clear();
            _itemDatas.Clear();
            _fonts.Clear();
            _atlases.Clear();
            // Textures are disposed and sound samples freed before their dictionaries are emptied.
            // The other collections are only dropped. The static archive list is left as it is.
            foreach (var item in _textures.Values)
                item.Dispose();
            _textures.Clear();
            _spineDatas.Clear();
            ParticleEmitterDatas.Clear();
            foreach (var item in _sounds.Values)
                item.FreeSample();
            _sounds.Clear();
            _bmFonts.Clear();
            _dataFiles.Clear();
        }

        /// <summary>
        /// Load content.txt
        /// </summary>
        public static void LoadContentArchiveList()
        {
            GameCore.Log("Loading content archive list");
            // Each call replaces the list, so archives from an earlier call no longer take part in
            // lookups.
            ContentArchiveList = new List<ContentArchive>();
            IniFile file = new IniFile();
            if (file.OpenFromFile(@"content.txt", true))
            {
                // Only the "dir" and "zip" keys are acted on. Any other key in content.txt is
                // skipped.
                while (file.NextLine(true))
                {
                    if (file.KeyEquals("dir"))
                    {
                        // A directory entry is added without checking that it exists. A missing
                        // directory simply never matches in FileExits or GetFileStream.
                        ContentArchiveList.Add(new ContentArchive(file.Value, ContentArchiveTypeEnum.Directory));
                        continue;
                    }

                    if (file.KeyEquals("zip"))
                    {
                        GameCore.Log("Trying to open zip archive '{0}'", file.Value);
                        var ca = new ContentArchive(file.Value, ContentArchiveTypeEnum.ZipFile);
                        
                        try
                        {
                            // A zip entry is added only if opening it succeeds. On failure it is
                            // logged and left out, and the remaining lines are still read.
                            ca.ZipArchive = new ZipArchive(File.OpenRead(ca.Name), ZipArchiveMode.Read);
                            ContentArchiveList.Add(ca);
                        }
                        catch (System.Exception ex)
                        {
                            GameCore.LogErr("Zip error {0}", ex);
                        }
                    }
                }

                GameCore.Log("Loaded {0} content archive(s).", ContentArchiveList.Count);
            }
            else
            {
                GameCore.LogErr("Unable to open content.txt");
            }
            // Close runs whether or not content.txt could be opened.
            file.Close();
        }

        /// <summary>
        /// Return the first directory type archive
        /// </summary>
        /// <returns></returns>
        public static ContentArchive GetFirstArchive(ContentArchiveTypeEnum type)
        {
            // Returns the first archive whose Type is Directory. It returns null when the list was
            // never loaded or holds no directory.
            return ContentArchiveList?.FirstOrDefault(ca => ca.Type == ContentArchiveTypeEnum.Directory);
        }

        public static bool FileExits(string fileName)
        {
            // The zip branch matches by running both the requested name and each entry name
            // through Path.GetFullPath against the current directory, then comparing with
            // case-sensitive Equals. For example, "gfx/a.png" matches the entry "gfx/a.png" but
            // not "GFX/a.png".
            string absolutePath = Path.GetFullPath(fileName);
            for (int i = 0; i < ContentArchiveList.Count; i++)
            {
                ContentArchive archive = ContentArchiveList[i];

                switch (archive.Type)
                {
                    case ContentArchiveTypeEnum.Directory:
                        {
                            // A directory archive is probed at Name combined with the relative
                            // file name. For example, the archive "data" and the file "gfx/a.png"
                            // give "data/gfx/a.png".
                            string fullPath = Path.Combine(archive.Name, fileName);
                            try
                            {
                                // Any exception is swallowed and the search moves on to the next
                                // archive, so a bad path reads as "not found".
                                if (File.Exists(fullPath))
                                    return true;
                            }
                            catch { }
                            break;
                        }
                        
                    case ContentArchiveTypeEnum.ZipFile:
                        try
                        {
                            if (archive.ZipArchive != null)
                            {
                                ZipArchiveEntry entry = archive.ZipArchive.Entries.FirstOrDefault(e => Path.GetFullPath(e.FullName).Equals(absolutePath));
                                if (entry != null)
                                    return true;
                            }
                        }
                        catch { }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Get file stream from a content archives
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Stream GetFileStream(string fileName)
        {
            // Discards which archive supplied the file. The caller owns and must dispose the
            // returned stream.
            return GetFileStream(fileName, out ContentArchive ca);
        }

        /// <summary>
        /// Get file stream from a content archives
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ca"></param>
        /// <returns></returns>
        public static Stream GetFileStream(string fileName, out ContentArchive ca)
        {
            // Uses the same probing as FileExits. The first archive in list order that holds the
            // file supplies the stream: a file stream for a directory, or the entry's stream for a
            // zip.
            string absolutePath = Path.GetFullPath(fileName);
            for (int i = 0; i < ContentArchiveList.Count; i++)
            {
                ca = ContentArchiveList[i];

                switch (ca.Type)
                {
                    case ContentArchiveTypeEnum.Directory:
                        {
                            string fullPath = Path.Combine(ca.Name, fileName);
                            try
                            {
                                if (File.Exists(fullPath))
                                    return File.OpenRead(fullPath);                                
                            }
                            catch { }
                            break;
                        }
                    
                    case ContentArchiveTypeEnum.ZipFile:
                        try
                        {
                            if (ca.ZipArchive != null)
                            {
                                ZipArchiveEntry entry = ca.ZipArchive.Entries.FirstOrDefault(e => Path.GetFullPath(e.FullName).Equals(absolutePath));
                                if (entry != null)
                                    return entry.Open();
                            }
                        }
                        catch { }
                        break;
                }                

            }
            // On a miss, the error is logged, ca is set to null and null is returned instead of
            // throwing. Callers must check for null.
            GameCore.LogErr("Unable to open file '{0}'. Not found in any content archive.", fileName);
            ca = null;
            return null;
        }

        /// <summary>
        /// Reload all texture from the sprite atlas
        /// </summary>
        /// <param name="atlas"></param>
        public void ReloadAtlas(SpriteAtlas atlas)
        {
            //reload all texture from the atlas
            string id = atlas.MyContent.GetTextureId(atlas.Texture);
            // The texture id is looked up in the atlas's owner first. If that fails, it is looked
            // up in GameCore.GlobalContent, and the texture is reloaded into whichever content
            // holds it.
            GameContent content = atlas.MyContent;
            if (id == null && atlas.MyContent != GameCore.GlobalContent)
            {
                id = GameCore.GlobalContent.GetTextureId(atlas.Texture);
                content = GameCore.GlobalContent;
            }
               

            // With bForceLoad, the file is read again and the id entry is overwritten. If no id
            // was found, the atlas keeps its current texture.
            if (id != null) 
                atlas.Texture = content.LoadTexture(id, atlas.TextureFileName, true);            

            //reaload atlas
            DataLoader.Texture = atlas.Texture;
            // DataLoader.Texture and TextureFileName are static fields, set here before
            // LoadDataFile runs.
            DataLoader.TextureFileName = atlas.TextureFileName;
            // Every key that maps to this atlas is removed, so CreateSpriteAtlas does not report
            // the id as already created. ToList copies the matches so the dictionary can be
            // changed during the loop.
            foreach (var item in _atlases.Where(a => a.Value == atlas).ToList())
                _atlases.Remove(item.Key);
            DataLoader.LoadDataFile(atlas.FileName, this, DataType.Atlas, atlas.Id);            
        }

        /// <summary>
        /// Reload all sounds
        /// </summary>
        public void ReloadSounds()
        {
            foreach (var item in _sounds.Values)
            {
                // Each sample is freed before it is loaded, so this also serves as the first load
                // from Init.
                item.FreeSample();
                item.LoadSample();
            }
        }

        /// <summary>
        /// Reaload all data files of the specific type
        /// </summary>
        /// <param name="dataType"></param>
        public void ReloadDataFiles(DataType dataType)
        {
            // Only Item, Part, Atlas and Emitter are emptied first. For any other type, the files
            // are parsed on top of existing entries.
            switch (dataType)
            {
                case DataType.Item:
                    _itemDatas.Clear();
                    // Item reloads also empty GameCore.TextureCache.
                    GameCore.TextureCache.Clear();
                    break;
                case DataType.Part:
                    PartDatas.Clear();
                    break;
                case DataType.Atlas:
                    _atlases.Clear();
                    break;
                case DataType.Emitter:
                    ParticleEmitterDatas.Clear();
                    break;
            }
            
            foreach (var item in _dataFiles)
            {
                if (dataType == DataType.Item)
                {
                    // For items, only file names containing "item" are parsed. For example,
                    // "data/items.txt" is parsed and "data/parts.txt" is skipped. Every other type
                    // reloads from every recorded file.
                    if (!item.ToLower().Contains("item"))
                        continue;
                }
                GameCore.Log("Reloading {0} from file '{1}'", dataType.ToString(), item);
                DataLoader.LoadDataFile(item, this, dataType);
            }
            if (dataType == DataType.Item)
            {
                // Atlases whose id starts with "item_icon_" (ignoring case) get their textures
                // reloaded. ToList is needed because ReloadAtlas removes entries from _atlases.
                foreach (var atlas in _atlases.Values.Where(a => a.Id.StartsWith("item_icon_", System.StringComparison.OrdinalIgnoreCase)).ToList())
                    ReloadAtlas(atlas);
                // The new item data must be initialised before live items are rebound to it below.
                InitItemData();
                foreach (var item in GameJnG.GetAllItemList())
                {
                    // A live item whose id is still present gets the new HeroItemData. Otherwise
                    // it keeps its old data. Either way it is initialised again.
                    if (_itemDatas.TryGetValue(item.Data.Id, out HeroItemData hd))
                    {
                        item.Data = hd;
                    }
                    item.InitData();
                }
            }
        }

        public List<SpriteAtlas> GetAtlasList()
        {
            // Returns a copy, so callers can change the result without touching the dictionary.
            return _atlases.Values.ToList();
        }

        /// <summary>
        /// Try to add data file to the dict.. returns false if adding was unsuccessful
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool AddDataFile(string filename)
        {
            // Names are compared after ToLowerLazy. For example, "Data/Items.txt" and
            // "data/items.txt" count as the same file: the second is logged and rejected.
            if (_dataFiles.Contains(filename.ToLowerLazy()))
            {
                GameCore.LogErr($"Data file '{filename}' already exist in game content.");
                return false;
            }
            return _dataFiles.Add(filename.ToLowerLazy());
        }

        /// <summary>
        /// Add bitmap font from the specific texture
        /// </summary>
        /// <param name="id"></param>
        /// <param name="textureFileName"></param>
        /// <returns></returns>
        public BitmapFont AddBitmapFont(string id, string textureFileName)
        {
            BitmapFont bitmapFont = new BitmapFont(id);
            bitmapFont.LoadTexture(textureFileName);
            // The id is used without normalisation. Dictionary.Add throws an ArgumentException if
            // a font with the same id was already added.
            _fonts.Add(id, bitmapFont);
            return bitmapFont;
        }

        /// <summary>
        /// Create a new sprite atlas from the existing texture
        /// </summary>
        /// <param name="id"></param>
        /// <param name="texture"></param>
        /// <returns></returns>
        public SpriteAtlas CreateSpriteAtlas(string id, Texture2D texture, string textureFileName, BlendModeEnum blendType = BlendModeEnum.Normal)
        {
            // If the id already exists, the error is logged and the existing atlas is returned,
            // keeping its own texture and blend state.
            SpriteAtlas atlas = GetSpriteAtlas(id);
            if (atlas == null)
            {
                atlas = new SpriteAtlas(id, texture);
                atlas.TextureFileName = textureFileName;
                atlas.BlendState = Utils.GetBlendState(blendType);
                _atlases.Add(id.ToLowerLazy(), atlas);
            }
            else
            {
                GameCore.LogErr("SpriteAtlas ID = {0} is already created!", id);
            }
            // MyContent is set on both paths, so ReloadAtlas can find the content that owns the
            // atlas.
            atlas.MyContent = this;
            return atlas;
        }

        /// <summary>
        /// Load texture from file or return existing texture from pool
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fileName"></param>
        public Texture2D LoadTexture(string id, string fileName, bool bForceLoad = false)
        {
            Texture2D tex;
            // The file is read only when forced or when the id is not cached. Otherwise the cached
            // texture is returned and fileName is ignored.
            if (bForceLoad || !_textures.TryGetValue(id.ToLowerLazy(), out tex))
            {
                tex = DataLoader.LoadTexture(fileName);
                // On a failed load, null is returned and the cache is left untouched, so a forced
                // reload keeps the old texture under the id.
                if (tex == null)
                {
                    GameCore.LogErr("Unable to load texture from file '{0}'", fileName);
                    return null;
                }
                _textures[id.ToLowerLazy()] = tex;
            }
            return tex;
        }

        /// <summary>
        /// Get the specific texture with the id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Texture2D GetTexture(string id)
        {
            Texture2D tex;
            _textures.TryGetValue(id.ToLowerLazy(), out tex);
            return tex;
        }

        /// <summary>
        /// Find the id of the texture in the list
        /// </summary>
        /// <param name="texture"></param>
        /// <returns></returns>
        public string GetTextureId(Texture2D texture)
        {
            // A linear reference-equality scan that returns the stored, normalised key. It returns
            // null if this instance does not hold the texture.
            foreach (var item in _textures)            
                if (item.Value == texture)
                    return item.Key;
            return null;
        }

        /// <summary>
        /// Create a new bitmap font with the specific id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BMFont CreateBMFont(string id)
        {
            // Get-or-create. A repeated id returns the existing font and logs no error.
            BMFont bmFont = GetBMFont(id);
            if (bmFont == null)
            {
                bmFont = new BMFont();
                _bmFonts[id.ToLowerLazy()] = bmFont;
            }
            return bmFont;
        }

        /// <summary>
        /// Return bitmap font by the id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BMFont GetBMFont(string id)
        {
            BMFont bmFont;
            _bmFonts.TryGetValue(id.ToLowerLazy(), out bmFont);
            return bmFont;
        }

        /// <summary>
        /// Add a new part data with the specified ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PartData CreatePartData(string id)
        {
            // A duplicate id is logged together with the file that first defined it. The old entry
            // is then replaced. Removing it first stops Dictionary.Add from throwing. Code still
            // holding the old object keeps the old object.
            PartData partData = GetPartData(id);
            if (partData != null)
            {
                GameCore.LogErr("Part data {0} was already created in file '{1}'", id, partData.FileName);
                PartDatas.Remove(id.ToLowerLazy());
            }
            partData = new PartData(id);
            // Gives the part a link back to the content that holds it.
            partData.MyContent = this;
            PartDatas.Add(id.ToLowerLazy(), partData);
            return partData;
        }

        /// <summary>
        /// Returns a part data with a given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PartData GetPartData(string id)
        {
            PartDatas.TryGetValue(id.ToLowerLazy(), out PartData partData);
            return partData;
        }

        /// <summary>
        /// Create a new hero item data with the id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HeroItemData CreateHeroItemData(string id)
        {
            // Follows the same rule as CreatePartData: a duplicate is logged with its earlier file
            // and then replaced by a fresh object.
            HeroItemData deviceData = GetHeroItemData(id);
            if (deviceData != null)
            {
                GameCore.LogErr("Hero device data {0} was already created in file '{1}'", id, deviceData.FileName);
                _itemDatas.Remove(id.ToLowerLazy());
            }
            deviceData = new HeroItemData(id);
            _itemDatas.Add(id.ToLowerLazy(), deviceData);
            return deviceData;
        }

        /// <summary>
        /// Returns a hero item data with a given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HeroItemData GetHeroItemData(string id)
        {
            HeroItemData deviceData = null;
            _itemDatas.TryGetValue(id.ToLowerLazy(), out deviceData);
            return deviceData;
        }

        public List<HeroItemData> GetHeroItemDataList()
        {
            // Returns a new list, so callers may change it freely.
            return new List<HeroItemData>(_itemDatas.Values);
        }

        public void Init()
        {
            // Parts are initialised first, and then the default icon atlas is looked up, before
            // item data is initialised.
            foreach (var item in PartDatas.Values)            
                item.Init();
            // Looked up through GameCore rather than this instance's own dictionary. A missing
            // atlas is only logged, and item initialisation still goes ahead.
            DefaultItemIconAtlas = GameCore.GetSpriteAtlas("item_icon", false);
            if (DefaultItemIconAtlas == null)
            {
                GameCore.LogErr("Undfined [atlas = item_icon] - unable to setup items");
            }
            InitItemData();
            // Spine data already initialised is skipped, so calling Init again does not initialise
            // it twice.
            foreach (var item in _spineDatas.Values)            
                if (!item.IsInitialized)
                    item.Init();            
            // Loads the sample of every registered sound.
            ReloadSounds();
        }

        private void InitItemData()
        {
            // Each item is initialised with this instance passed in.
            foreach (var item in _itemDatas.Values)            
                item.Init(this);                       
        }

        public void LogInfo(string captionText)
        {
            GameCore.Log(captionText);
            GameCore.Log($"  Textures: {_textures.Count}");
            GameCore.Log($"  Atlases: {_atlases.Count}");
            // The "Fonts" count is of BMFont entries only. Fonts added through AddBitmapFont are
            // not counted.
            GameCore.Log($"  Fonts: {_bmFonts.Count}");
            GameCore.Log($"  Parts: {PartDatas.Count}");
            GameCore.Log($"  Emitters: {ParticleEmitterDatas.Count}");
            GameCore.Log($"  Spines: {_spineDatas.Count}");
            GameCore.Log($"  Sounds: {_sounds.Count}");
            GameCore.Log($"  Items: {_itemDatas.Count}");
            GameCore.Log($"  Paths: {_bezierPaths.Count}");
        }

        public ParticleEmitterData CreateParticleEmitterData(string id)
        {
            // Follows the same duplicate rule as CreatePartData: the earlier entry is logged with
            // its file, then replaced.
            ParticleEmitterData emitterData = GetParticleEmitterData(id);
            if (emitterData != null)
            {
                GameCore.LogErr("Particle emitter data '{0}' was already created in file '{1}'", id, emitterData.FileName);
                ParticleEmitterDatas.Remove(id.ToLowerLazy());
            }
            emitterData = new ParticleEmitterData(id);
            ParticleEmitterDatas.Add(id.ToLowerLazy(), emitterData);
            return emitterData;
        }

        /// <summary>
        /// Return existing emitter data with a given ID, otherwise returns NULL
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParticleEmitterData GetParticleEmitterData(string id)
        {
            ParticleEmitterDatas.TryGetValue(id.ToLowerLazy(), out ParticleEmitterData emitterData);
            return emitterData;
        }

        public void RemoveParticleEmitterData(string id)
        {
            // Removing an id that is not present does nothing.
            ParticleEmitterDatas.Remove(id.ToLowerLazy());
        }

        /// <summary>
        /// Create a new Spine Data with the not-existing ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SpineData CreateSpineData(string id)
        {
            // A duplicate id is logged and replaced by a new SpineData, which starts
            // uninitialised, so Init will initialise it.
            SpineData spineData = GetSpineData(id);
            if (spineData != null)
            {
                GameCore.LogErr("Spine data '{0}' was already created in file '{1}'", id, spineData.FileName);
                _spineDatas.Remove(id.ToLowerLazy());
            }
            spineData = new SpineData(id);
            _spineDatas.Add(id.ToLowerLazy(), spineData);
            return spineData;
        }

        public BezierPath CreateBezierPath(string id)
        {
            // A duplicate path is logged and replaced. New paths are built with null as the second
            // constructor argument.
            BezierPath path = GetBezierPath(id);
            if (path != null)
            {
                GameCore.LogErr("Path '{0}' was already created in file '{1}'", id, path.FileName);
                _bezierPaths.Remove(id.ToLowerLazy());
            }
            path = new BezierPath(id, null);
            _bezierPaths.Add(id.ToLowerLazy(), path);
            return path;
        }

        /// <summary>
        /// Return an existing Spine Data with the ID, othreise returns NULL
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SpineData GetSpineData(string id)
        {
            // Returns null when the id is not registered. The id is normalised as in every other
            // getter.
            _spineDatas.TryGetValue(id.ToLowerLazy(), out SpineData spineData);
            return spineData;
        }

        public BezierPath GetBezierPath(string id)
        {
            _bezierPaths.TryGetValue(id.ToLowerLazy(), out BezierPath path);
            return path;
        }

        /// <summary>
        /// Create a new SoundData with the not-existingId
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SoundData CreateSoundData(string id)
        {
            // Get-or-create with no error on a duplicate. Every new sound is a SoundDataBass, and
            // its sample is loaded later by ReloadSounds.
            SoundData soundData = GetSoundData(id);
            if (soundData == null)
            {
                soundData = new SoundDataBass(id);
                _sounds.Add(id.ToLowerLazy(), soundData);
            }
            return soundData;
        }

        /// <summary>
        /// Return an existing SoundData with the ID, otherwise returns NULL
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SoundData GetSoundData(string id)
        {
            _sounds.TryGetValue(id.ToLowerLazy(), out SoundData soundData);
            return soundData;
        }

        public List<SoundData> GetAllSoundData()
        {
            // Returns a copy of the registered sounds.
            return _sounds.Values.ToList();
        }

        /// <summary>
        /// Get the sprite atlas with the specified ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SpriteAtlas GetSpriteAtlas(string id)
        {
            // Returns null when no atlas has that id.
            _atlases.TryGetValue(id.ToLowerLazy(), out SpriteAtlas atlas);
            return atlas;
        }

    }
}
