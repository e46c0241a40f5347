// Stand-in for the Spine runtime (namespace Spine): reads a skeleton JSON file's bones, slots,
// skins (region and bounding-box attachments), events, and animations (name, duration = the
// latest key time, event keys). Other timelines are skipped: they are not applied to bones in
// this stand-in. Binary skeletons are not read at all.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Spine
{
    public class SkeletonJson
    {
        private AtlasAttachmentLoader _attachmentLoader;

        public SkeletonJson(params Atlas[] atlasArray)
        {
            _attachmentLoader = new AtlasAttachmentLoader(atlasArray);
        }

        public SkeletonData ReadSkeletonData(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            SkeletonData skeletonData = new SkeletonData();
            StreamReader streamReader = reader as StreamReader;
            FileStream fileStream = streamReader == null ? null : streamReader.BaseStream as FileStream;
            skeletonData.Name = fileStream == null ? "" : Path.GetFileNameWithoutExtension(fileStream.Name);

            using (JsonDocument document = JsonDocument.Parse(reader.ReadToEnd()))
            {
                JsonElement root = document.RootElement;
                JsonElement section;

                if (root.TryGetProperty("bones", out section))
                {
                    foreach (JsonElement boneMap in section.EnumerateArray())
                    {
                        BoneData parent = null;
                        string parentName = GetString(boneMap, "parent", null);
                        if (parentName != null)
                        {
                            parent = skeletonData.FindBone(parentName);
                            if (parent == null)
                                throw new Exception("Parent bone not found: " + parentName);
                        }
                        BoneData boneData = new BoneData(skeletonData.Bones.Count, GetString(boneMap, "name", null), parent);
                        boneData.X = GetFloat(boneMap, "x", 0);
                        boneData.Y = GetFloat(boneMap, "y", 0);
                        boneData.Rotation = GetFloat(boneMap, "rotation", 0);
                        boneData.ScaleX = GetFloat(boneMap, "scaleX", 1);
                        boneData.ScaleY = GetFloat(boneMap, "scaleY", 1);
                        skeletonData.Bones.Add(boneData);
                    }
                }

                if (root.TryGetProperty("slots", out section))
                {
                    foreach (JsonElement slotMap in section.EnumerateArray())
                    {
                        string boneName = GetString(slotMap, "bone", null);
                        BoneData boneData = skeletonData.FindBone(boneName);
                        if (boneData == null)
                            throw new Exception("Slot bone not found: " + boneName);
                        SlotData slotData = new SlotData();
                        slotData.Index = skeletonData.Slots.Count;
                        slotData.Name = GetString(slotMap, "name", null);
                        slotData.BoneData = boneData;
                        slotData.AttachmentName = GetString(slotMap, "attachment", null);
                        string color = GetString(slotMap, "color", null);
                        if (color != null)
                        {
                            slotData.R = ToColor(color, 0);
                            slotData.G = ToColor(color, 1);
                            slotData.B = ToColor(color, 2);
                            slotData.A = ToColor(color, 3);
                        }
                        skeletonData.Slots.Add(slotData);
                    }
                }

                // Older files map skin names to their slots; newer ones list skins with a name.
                if (root.TryGetProperty("skins", out section))
                {
                    if (section.ValueKind == JsonValueKind.Array)
                    {
                        foreach (JsonElement skinMap in section.EnumerateArray())
                        {
                            JsonElement attachments;
                            if (!skinMap.TryGetProperty("attachments", out attachments))
                                attachments = default(JsonElement);
                            ReadSkin(skeletonData, GetString(skinMap, "name", null), attachments);
                        }
                    }
                    else
                    {
                        foreach (JsonProperty skinEntry in section.EnumerateObject())
                            ReadSkin(skeletonData, skinEntry.Name, skinEntry.Value);
                    }
                }

                if (root.TryGetProperty("events", out section))
                {
                    foreach (JsonProperty eventEntry in section.EnumerateObject())
                    {
                        EventData eventData = new EventData(eventEntry.Name);
                        eventData.Int = GetInt(eventEntry.Value, "int", 0);
                        eventData.Float = GetFloat(eventEntry.Value, "float", 0);
                        eventData.String = GetString(eventEntry.Value, "string", null);
                        skeletonData.Events.Add(eventData);
                    }
                }

                if (root.TryGetProperty("animations", out section))
                {
                    foreach (JsonProperty animationEntry in section.EnumerateObject())
                        skeletonData.Animations.Add(ReadAnimation(skeletonData, animationEntry.Name, animationEntry.Value));
                }
            }
            return skeletonData;
        }

        private void ReadSkin(SkeletonData skeletonData, string skinName, JsonElement slotsMap)
        {
            Skin skin = new Skin(skinName);
            if (slotsMap.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty slotEntry in slotsMap.EnumerateObject())
                {
                    SlotData slotData = skeletonData.FindSlot(slotEntry.Name);
                    if (slotData == null)
                        throw new Exception("Skin slot not found: " + slotEntry.Name);
                    foreach (JsonProperty attachmentEntry in slotEntry.Value.EnumerateObject())
                    {
                        Attachment attachment = ReadAttachment(skin, attachmentEntry.Name, attachmentEntry.Value);
                        if (attachment != null)
                            skin.AddAttachment(slotData.Index, attachmentEntry.Name, attachment);
                    }
                }
            }
            skeletonData.Skins.Add(skin);
            if (skinName == "default")
                skeletonData.DefaultSkin = skin;
        }

        /// <summary>Only region and bounding-box attachments are read; others give null.</summary>
        private Attachment ReadAttachment(Skin skin, string name, JsonElement map)
        {
            name = GetString(map, "name", name);
            string type = GetString(map, "type", "region");
            if (type == "region")
            {
                RegionAttachment region = _attachmentLoader.NewRegionAttachment(skin, name, GetString(map, "path", name));
                region.X = GetFloat(map, "x", 0);
                region.Y = GetFloat(map, "y", 0);
                region.Rotation = GetFloat(map, "rotation", 0);
                region.ScaleX = GetFloat(map, "scaleX", 1);
                region.ScaleY = GetFloat(map, "scaleY", 1);
                region.Width = GetFloat(map, "width", 32);
                region.Height = GetFloat(map, "height", 32);
                string color = GetString(map, "color", null);
                if (color != null)
                {
                    region.R = ToColor(color, 0);
                    region.G = ToColor(color, 1);
                    region.B = ToColor(color, 2);
                    region.A = ToColor(color, 3);
                }
                region.UpdateOffset();
                return region;
            }
            if (type == "boundingbox")
            {
                BoundingBoxAttachment box = _attachmentLoader.NewBoundingBoxAttachment(skin, name);
                JsonElement vertices;
                if (map.TryGetProperty("vertices", out vertices))
                {
                    List<float> values = new List<float>();
                    foreach (JsonElement value in vertices.EnumerateArray())
                        values.Add(value.GetSingle());
                    box.Vertices = values.ToArray();
                }
                return box;
            }
            return null;
        }

        private static Animation ReadAnimation(SkeletonData skeletonData, string name, JsonElement map)
        {
            Animation animation = new Animation(name, GetLatestTime(map));
            JsonElement events;
            if (map.TryGetProperty("events", out events))
            {
                foreach (JsonElement eventMap in events.EnumerateArray())
                {
                    string eventName = GetString(eventMap, "name", null);
                    EventData eventData = skeletonData.FindEvent(eventName);
                    if (eventData == null)
                        throw new Exception("Event not found: " + eventName);
                    Event e = new Event(GetFloat(eventMap, "time", 0), eventData);
                    e.Int = GetInt(eventMap, "int", eventData.Int);
                    e.Float = GetFloat(eventMap, "float", eventData.Float);
                    e.String = GetString(eventMap, "string", eventData.String);
                    animation.Events.Add(e);
                }
                animation.Events.Sort((e1, e2) => e1.Time.CompareTo(e2.Time));
            }
            return animation;
        }

        /// <summary>The largest "time" of any key in any timeline of the animation.</summary>
        private static float GetLatestTime(JsonElement element)
        {
            float latest = 0;
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    if (property.Name == "time" && property.Value.ValueKind == JsonValueKind.Number)
                        latest = Math.Max(latest, property.Value.GetSingle());
                    else
                        latest = Math.Max(latest, GetLatestTime(property.Value));
                }
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in element.EnumerateArray())
                    latest = Math.Max(latest, GetLatestTime(item));
            }
            return latest;
        }

        private static string GetString(JsonElement map, string name, string defaultValue)
        {
            JsonElement value;
            if (map.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String)
                return value.GetString();
            return defaultValue;
        }

        private static float GetFloat(JsonElement map, string name, float defaultValue)
        {
            JsonElement value;
            if (map.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.Number)
                return value.GetSingle();
            return defaultValue;
        }

        private static int GetInt(JsonElement map, string name, int defaultValue)
        {
            JsonElement value;
            if (map.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.Number)
                return (int)value.GetDouble();
            return defaultValue;
        }

        /// <summary>One channel (0 red to 3 alpha) of an "rrggbbaa" hex colour, as 0 to 1.</summary>
        private static float ToColor(string hex, int channel)
        {
            // A channel past the end of the string reads as 1, so "ff0000" gives alpha 1. Spine's
            // runtime throws unless the string has exactly 8 digits.
            if (hex.Length < channel * 2 + 2)
                return 1;
            return int.Parse(hex.Substring(channel * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
        }
    }

    public class SkeletonBinary
    {
        public SkeletonBinary(params Atlas[] atlasArray)
        {
        }

        /// <summary>Binary skeletons are not read by this stand-in: always throws.</summary>
        public SkeletonData ReadSkeletonData(Stream input)
        {
            throw new NotSupportedException("Binary Spine skeletons are not read (export the skeleton as JSON).");
        }
    }
}
