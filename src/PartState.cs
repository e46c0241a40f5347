/*
 * Holds one named state of a part: position, look, animation, sound and flag values. Each value
 * has a Use flag that marks whether the state sets it. Clone makes a full copy, including a new
 * sound array. MergeCopy clones another state and then layers this state's offset, scale, rotation
 * and z-order onto it. ToString returns the id.
 */
namespace SyreVel
{
  using System;
  using Microsoft.Xna.Framework;

  public class PartState
  {
    /// <summary>
    /// The id given to the default state.
    /// </summary>
    public const string DEFAULT_ID = "idle";

    public string Id;
    
    // Data of State
    public Vector2 Offset;
    public Vector2 Scale;
    public float Rotation;
    public SpriteAtlas Atlas;
    public string AtlasId;
    public int Frame;
    public Color Color;
    public int ZOrder;
    public string AnimId;
    public string RemconText;
    public float AnimDuration;
    public string SpineAnimId;
    public bool IsAnimLooped;
    public bool IsEnabled;
    public bool IsVisible;
    public bool IsImmortal;
    public bool EmitterReset;
    public bool PhysEnabled;
    public bool PathPaused;
    public Vector2 Velocity;

    /// <summary>
    /// Clone copies this into a new array, so cloned states never share sound lists.
    /// </summary>
    public string[] SoundIdArray;
    public bool IsSoundLooped;
        
    // State fields use flags
    public bool UseOffset;
    public bool UseScale;
    public bool UseAtlas;
    public bool UseFrame;
    public bool UseRotation;
    public bool UseColor;
    public bool UseZOrder;
    public bool UseAnim;
    public bool UseSound;
    public bool UseSpineAnim;
    public bool UseEnabled;
    public bool UseVisible;
    public bool UseImmortal;
    public bool UseEmitterReset;
    public bool UsePhysEnabled;
    public bool UsePathPaused;
    public bool UseRemconText;
    public bool UseVelocity;

    /// <summary>
    /// Called by PartData to create state
    /// </summary>
    public PartState(string id)
    {
      // Defaults give a neutral state: unit scale, white colour, enabled, visible and physics on.
      // All Use flags start false, so a new state sets nothing until flags are turned on.
      this.Id = id;
      this.ZOrder = 0;
      this.Scale = new Vector2(1, 1);
      this.AnimDuration = 1;
      this.IsAnimLooped = false;
      this.IsEnabled = true;
      this.IsVisible = true;
      this.IsImmortal = false;
      this.PhysEnabled = true;
      this.Color = Color.White;
    }


    /// <summary>
    /// Create exact copy
    /// </summary>
    /// <returns></returns>
    public PartState Clone()
    {
      // The constructor sets the id and defaults, and every field is then overwritten from this
      // state.
      var newState = new PartState(Id);
      newState.Offset = Offset;
      newState.Scale = Scale;
      newState.Rotation = Rotation;
      newState.Velocity = Velocity;
      newState.ZOrder = ZOrder;

      newState.AtlasId = AtlasId;
      // The atlas object is shared by reference, while AtlasId is copied as a string.
      newState.Atlas = Atlas;
      newState.Frame = Frame;
      newState.Color = Color;
      newState.AnimId = AnimId;
      newState.SpineAnimId = SpineAnimId;
      newState.RemconText = RemconText;
      newState.AnimDuration = AnimDuration;

      newState.IsAnimLooped = IsAnimLooped;
      newState.IsEnabled = IsEnabled;
      newState.IsVisible = IsVisible;
      newState.IsImmortal = IsImmortal;
      newState.EmitterReset = EmitterReset;
      newState.PhysEnabled = PhysEnabled;
      newState.PathPaused = PathPaused;

      // sound
      newState.IsSoundLooped = IsSoundLooped;
      // A null or empty source array leaves the clone's array null, not empty.
      if (!SoundIdArray.IsNullOrEmpty())
      {
        newState.SoundIdArray = new string[SoundIdArray.Length];
        SoundIdArray.CopyTo(newState.SoundIdArray, 0);
      }



      newState.UseOffset = UseOffset;
      newState.UseScale = UseScale;
      newState.UseRotation = UseRotation;
      newState.UseVelocity = UseVelocity;
      newState.UseZOrder = UseZOrder;

      newState.UseAtlas = UseAtlas;
      newState.UseFrame = UseFrame;
      newState.UseColor = UseColor;
      newState.UseAnim = UseAnim;
      newState.UseSound = UseSound;
      newState.UseSpineAnim = UseSpineAnim;
      newState.UseEnabled = UseEnabled;
      newState.UseVisible = UseVisible;
      newState.UseImmortal = UseImmortal;
      newState.UseEmitterReset = UseEmitterReset;
      newState.UsePhysEnabled = UsePhysEnabled;
      newState.UsePathPaused = UsePathPaused;
      newState.UseRemconText = UseRemconText;

      return newState;
    }

    /// <summary>
    /// Merges this state (usually edited state) into
    /// a copy of mergedState and returns it.
    /// Offset and rotation are added, scale is multiplied
    /// and z-order is replaced.
    /// </summary>
    /// <param name="mergedState"></param>
    /// <returns></returns>
    public PartState MergeCopy(PartState mergedState)
    {
      // Starting from a clone of mergedState means every field not handled below keeps
      // mergedState's value, including atlas, colour and animation.
      var newState = mergedState.Clone();

      if (this.UseOffset)
      {
        // Offsets add. For example, (10,0) merged with (2,3) gives (12,3).
        newState.Offset = newState.Offset + this.Offset;
        newState.UseOffset = true;
      }

      if (this.UseScale)
      {
        // Scale multiplies component by component. For example, (2,2) times (0.5,1) gives (1,2).
        newState.Scale = newState.Scale * this.Scale;
        newState.UseScale = true;
      }

      if (this.UseRotation)
      {
        // Rotations add, so 0.5 merged with 0.25 gives 0.75.
        newState.Rotation = newState.Rotation + this.Rotation;
        newState.UseRotation = true;
      }

      if (this.UseZOrder)
      {
        // Z-order replaces the merged value instead of adding to it.
        newState.ZOrder = this.ZOrder;
        newState.UseZOrder = true;
      }

      return newState;
    }



    public override string ToString()
    {
      // Returns only the id, so states show by name in logs and debug views.
      return this.Id;
    }

  }
}
