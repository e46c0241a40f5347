namespace SyreVel
{
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// This is used to swap out sections of a part.
  /// </summary>
  /// <remarks>
  /// For example, you could create a HeroWeapon part (a body), and
  /// make it so the Jetpack uses HeroSilverJetpack instead of JetpackNormal.
  /// This can be done with data replace.
  /// It is useful for things like alternate skins, or dynamically changing parts of a mech.
  /// </remarks>
  public class PartMap
  {
    public string SkinId;
    public Dictionary<string, string> MapIds;
    /// <summary>
    /// Keys are child part ids found with GetChildByIdDeep; values are fractions where 0 puts the
    /// part at TargetOffset.X and 1 at TargetOffset.Y.
    /// </summary>
    public Dictionary<string, float> PartOffsetXPercentages;


    /// <summary>
    /// MapIds stays null until the first AddItem, so every reader has to check it for null.
    /// </summary>
    public PartMap()
    {
      PartOffsetXPercentages = new Dictionary<string, float>();
    }


    /// <summary>
    /// Adds a Data replacement entry.
    /// </summary>
    /// <param name="originalId">The local path to the partdata item that will be changed. For example, "Weapon::Jetpack"</param>
    /// <param name="newPartId">The new dataId to use. Example "HeroSilverJetpack"</param>
    public void AddItem(string originalId, string newPartId)
    {
      if (MapIds == null)
      {
        MapIds = new Dictionary<string, string>();
      }
      // A second call with the same originalId replaces the earlier mapping.
      MapIds[originalId] = newPartId;
    }


    /// <summary>
    /// Applies the stored X offset percentages to the matching child parts.
    /// </summary>
    /// <param name="mainPart"></param>
    public void ApplyOffsetXToAllParts(GameObject mainPart)
    {
      // Keys with no matching child are skipped with no error.
      foreach(var pair in PartOffsetXPercentages)
      {
        var go = mainPart.GetChildByIdDeep(pair.Key);
        if (go != null)
        {
          // TargetOffset is used as a range, not as a point: X is the start and Y the end. For
          // example, X=10, Y=30 and a value of 0.25 give 15.
          go.Position.X = go.PartData.TargetOffset.X + (go.PartData.TargetOffset.Y - go.PartData.TargetOffset.X) * pair.Value;
        }
      }
    }


    /// <summary>
    /// Returns a new PartData copied from originalData, so originalData is never changed. Each
    /// mapped child is swapped for its replacement part, but its own TargetOffset is kept.
    /// </summary>
    public PartData CreateModifiedData(PartData originalData, string id, string idPrefix = null)
    {
      PartData modifiedData = new PartData(id);
      modifiedData.CopyValuesFrom(originalData);

      if (MapIds != null)
      {
        foreach (var pair in MapIds)
        {
          var childData = modifiedData.FindChildOnPath(pair.Key);
          if (childData != null)
          {
            string partIdnew = null;
            
            // The prefix goes in front of the replacement id only. The map key, a path, is used as
            // it is.
            if (idPrefix != null)
              partIdnew = idPrefix + pair.Value;
            else
              partIdnew = pair.Value;
            
            var partData = GameCore.GetPartData(partIdnew);
            if (partData != null)
            {
              // need to specificslly copy that part because we don't want chid to replace to much things ...
              var offset = childData.TargetOffset;

              // Don't use prefab for this replacement ...
              childData.CopyValuesFrom(partData, mergeStates: false);

              // .. but target offsets are important
              childData.TargetOffset = offset;
            }
            else
              GameCore.LogErr("Unable to find part '{0}' for original part '{1}'", partIdnew, childData.GetHierarchyId());

            // The skin id is set even when the replacement part was not found, so the child is
            // still tagged with this skin.
            childData.SkinId = this.SkinId;

          }
        }
      }
      modifiedData.SkinId = SkinId;
      
      return modifiedData;
    }


    public void SaveToFile(StreamWriter file)
    {
      JnG.SaveGame.WriteLine(string.Format("[part_map={0}]", SkinId), file);
      if (MapIds != null)
      {
        foreach (var pair in MapIds)
        {
          JnG.SaveGame.WriteLine(string.Format("\tm.{0}={1}", pair.Key, pair.Value), file);
        }
      }
      if(PartOffsetXPercentages != null)
      {
        foreach(var pair in PartOffsetXPercentages)
        {
          // The fraction is stored as a whole percent and cut, not rounded. For example, 0.257 is
          // written as 25, so a reload loses precision.
          JnG.SaveGame.WriteLine(string.Format("\tox.{0}={1}", pair.Key, (int)(pair.Value*100)), file);
        }
      }

    }

  }

}
