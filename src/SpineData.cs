/*
 * Describes one Spine skeleton. LoadFromIniFile fills in the atlas, the skeleton file path, the
 * binary flag and the queued animation mixes from an ini section. Init must be called afterwards
 * to read the skeleton data through that atlas, rename duplicate bone names and build
 * AnimationStateData. The mixes are held in a list because AnimationStateData does not exist until
 * Init runs. Failures are written with GameCore.LogErr instead of being thrown, and IsInitialized
 * tells callers whether Init got to its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Spine;
using Spine;

namespace SyreVel
{
    public class SpineData
    {
        public string Id;
        public string FileName;

        /// <summary>
        /// Set by the "atlas" or "files" key and handed to whichever skeleton reader Init uses; it
        /// stays unchanged when the atlas file yields no stream.
        /// </summary>
        public Atlas Atlas;
        /// <summary>
        /// When this is still null, Init logs an error and returns without building anything.
        /// </summary>
        public string SkeletonFileName;
        public SkeletonData SkeletonData;
        public AnimationStateData AnimationStateData;
        public bool IsBinary;
        /// <summary>
        /// Becomes true only when Init runs its try block to the end; the early return on a missing
        /// file name and any exception leave it false.
        /// </summary>
        public bool IsInitialized = false;

        private List<SpineMix> _mixList;

        public SpineData(string id)
        {
            Id = id;
            IsBinary = false;
        }

        /// <summary>
        /// Queues a mix for Init to apply. Pairs are not checked for duplicates, so repeated pairs
        /// are all passed to SetMix in the order they were added.
        /// </summary>
        public SpineMix AddMix(string animNameFrom, string animNameTo, float duration)
        {
            if (_mixList == null)
                _mixList = new List<SpineMix>();

            SpineMix mix = new SpineMix() { AnimNameFrom = animNameFrom, AnimNameTo = animNameTo, Duration = duration };
            _mixList.Add(mix);
            return mix;
        }

        public void Init()
        {
            try
            {
                if (SkeletonFileName == null)
                {
                    GameCore.LogErr(string.Format("Undefined skeleton file name for [spine = {0}] in file '{1}'",
                        Id, FileName));
                    return;
                }

                if (IsBinary)
                {
                    SkeletonBinary skeletonBinary = new SkeletonBinary(new Atlas[] { Atlas });
                    using (Stream stream = GameContent.GetFileStream(SkeletonFileName))
                    {
                        SkeletonData = skeletonBinary.ReadSkeletonData(stream); 
                    } 
                }
                else
                {
                    SkeletonJson skeletonJson = new SkeletonJson(new Atlas[] { Atlas });
                    using (Stream stream = GameContent.GetFileStream(SkeletonFileName))
                    {
                        // When GetFileStream returns null, the JSON branch leaves SkeletonData as
                        // it was, which is null on a first call.
                        if (stream != null)
                            SkeletonData = skeletonJson.ReadSkeletonData(new StreamReader(stream));
                    }
                }

                //check for duplicity bone names
                int duplicityCounter = 0;
                if (SkeletonData != null)
                {
                    // Each bone is compared with every bone before it, walking down from the last
                    // index. The later bone of a matching pair is renamed and the earlier one
                    // keeps its name, and the counter makes every new name distinct. For bones [a,
                    // a, a], index 2 matches index 1 and becomes a_duplicate_0, index 1 matches
                    // index 0 and becomes a_duplicate_1, and index 0 stays a.
                    for (int i = SkeletonData.Bones.Count - 1; i >= 0; i--)
                    {
                        BoneData boneData1 = SkeletonData.Bones.Items[i];  
                        for (int ii = i - 1; ii >= 0; ii--)
                        {
                            BoneData boneData2 = SkeletonData.Bones.Items[ii];
                            if (Utils.Equals(boneData1.Name, boneData2.Name))
                            {
                                GameCore.LogErr(string.Format(
                                    "Duplicity spine bone name {0} = {1} in file '{2}' - renamed to {3}_duplicate_{4}",
                                    boneData1.Name, boneData2.Name, FileName, boneData1.Name, duplicityCounter));
                                boneData1.SetName(boneData1.Name + "_duplicate_" + duplicityCounter);
                                duplicityCounter += 1;
                                break;
                            }
                        }
                    }
                }

                AnimationStateData = new AnimationStateData(SkeletonData);
                if (_mixList != null)
                {
                    foreach (SpineMix mix in _mixList)
                    {
                        // Each mix has its own try, so a mix that SetMix rejects is logged and the
                        // remaining mixes are still applied.
                        try
                        {
                            AnimationStateData.SetMix(mix.AnimNameFrom, mix.AnimNameTo, mix.Duration);
                        }
                        catch (Exception e)
                        {
                            GameCore.LogErr(string.Format("Error in mix in [Spine = {0}] from file '{1}' in file '{2}': {3}",
                            Id, SkeletonFileName, FileName, e.ToString()));
                        }
                    }
                }

                IsInitialized = true;
                
            }
            catch (Exception e)
            {
                // Any exception from reading the skeleton or building its state ends up here,
                // logged with the Id and both file names.
                GameCore.LogErr(string.Format("Unable to load skeleton for [Spine = {0}] from file '{1}' in file '{2}': {3}",
                    Id, SkeletonFileName, FileName, e.ToString()));
            }
        }

        /// <summary>
        /// Reads keys until the next main section starts. Lines that DataLoader.CheckParams handles
        /// are skipped before any key is tested.
        /// </summary>
        internal void LoadFromIniFile(IniFile iniFile, GameContent content)
        {
            FileName = iniFile.FileName;

            while (iniFile.NextLine())
            {
                if (DataLoader.CheckParams(iniFile, content))
                    continue;

                // New main 
                if (iniFile.ValueType == IniFileValueType.MainSection)
                    break;

                string[] paramArray;
                if (iniFile.KeyEquals("atlas"))
                {
                    try
                    {
                        string filePath = iniFile.GetPathFromValue();
                        // The atlas directory is passed so the atlas can load its page images from
                        // beside it, through XnaTextureLoader on the static graphics device.
                        using (Stream stream = GameContent.GetFileStream(filePath))
                        {
                            if (stream != null)
                                Atlas = new Atlas(new StreamReader(stream), Path.GetDirectoryName(filePath),
                                    new XnaTextureLoader(GameCore.GraphicsDeviceStatic));
                        }
                    }
                    catch (Exception e)
                    {
                        iniFile.LogErr("Unable to load Spine atlas from file '{0}': {1}", iniFile.Value, e.ToString());
                    }

                } else if (iniFile.KeyEquals("skeleton"))
                {
                    SkeletonFileName = iniFile.GetPathFromValue();
                }
                else if (iniFile.KeyEquals("files"))
                {
                    // One base name gives both files, resolved against the ini file's directory: a
                    // value of hero yields hero.atlas and hero.json there.
                    string atlasFilePath = DataUtils.GetPathFromValue(iniFile.Value + ".atlas",Path.GetDirectoryName(iniFile.FileName));
                    try
                    {
                        using (Stream stream = GameContent.GetFileStream(atlasFilePath))
                        {
                            if (stream != null)

                                Atlas = new Atlas(new StreamReader(stream), Path.GetDirectoryName(atlasFilePath),
                                    new XnaTextureLoader(GameCore.GraphicsDeviceStatic));
                        }

                    }
                    catch (Exception e)
                    {
                        iniFile.LogErr("Unable to load Spine atlas from file '{0}': {1}", atlasFilePath, e.ToString());
                    }

                    SkeletonFileName = DataUtils.GetPathFromValue(iniFile.Value + ".json",Path.GetDirectoryName(iniFile.FileName));
                }
                else if (iniFile.KeyEquals("binary"))
                {
                    // Any non-zero integer selects the binary reader.
                    IsBinary = iniFile.GetIntValue() == 0 ? false : true;
                }
                else if (iniFile.KeyEquals("mix") && iniFile.TryGetStringArray(3, out paramArray))
                {
                    float duration;
                    // float.TryParse reads with the current culture. The value is in milliseconds
                    // and is divided by 1000, so 250 becomes a 0.25 second mix.
                    if (float.TryParse(paramArray[2], out duration))
                    {
                        AddMix(paramArray[0], paramArray[1], duration/1000);
                    }
                    else
                    {
                        iniFile.LogErr("Wrong duration param.");
                    }
                }
                else
                {
                    // Keys not matched above are logged as unknown, and so is a "mix" line without
                    // three values.
                    iniFile.LogErr("Unknown spine command");
                }
            }
        }
    }
}
