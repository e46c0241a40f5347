/*
 * Holds the settings of one shot stream, such as timing, spread, shot ranges, path, sound and
 * gun-fire visuals. FireRate is derived from the delay and shot count. GunFireId and
 * SetPathControlPoints turn raw values into part data and path points, and the constructor sets
 * non-zero defaults for the shot scale and gun-fire scale.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class ShotStreamData
{
    public int Number;
    public float FireRate
    {
        // Shots per second. Example: a delay of 0.25 with 2 shots gives 8. A delay of zero gives
        // float infinity rather than an exception.
        get { return (1f / ShotDelay) * ShotCount;}
    }
    public float ShotDamage;
    public float Heat;
    public float ShotDelay;
    public float StartDelay;
    public int ZOrder;
    public FloatRange ArcRange;
    public float ArcSpeed;
    public int SpreadMode;
    public int ShotCount;
    public FloatRange ShotRotationRange;
    public bool   IsShotAngleAbsolute;
    public FloatRange ShotRotationSpeedRange;
    public FloatRange ShotSpeedRange;
    public FloatRange ShotScaleRange;
    public FloatRange ShotLifeTimeRange;
    public bool   IsLifeTimeUsedToDPS;
    public bool   ResetFire;
    public PartData ShotData;
    public List<Vector2> PathControlPointList;
    public int    PathFlipMode;

    public Vector2Range OffsetRange;

    public string SoundId;
    public string SoundStopId;
    public bool IsSoundLooped;

    public bool IsGunFireLooped;
    public bool IsSingleShot;
    public bool ShotAsChild;
    public bool GunFireUseStreamRotation;
    public Vector2 GunFireoOffset;
    public Vector2 GunFireScale;

    public bool IsSingleGunFire;

    public PartData GunFireData;

    /// <summary>
    /// GunFireId can only be written. It resolves the id to part data and logs an error when none
    /// is found, leaving GunFireData null.
    /// </summary>
    public string GunFireId
    {
        set
        {
            GunFireData = GameCore.GetPartData(value);
            if (GunFireData == null)
            {
                GameCore.LogErr("Unable to find gun fire data '{0}'", value);
            }
        }
    }

    public void SetPathControlPoints(float[] cpArray)
    {
        PathControlPointList = new List<Vector2>();
        
        // The array holds x,y pairs, for example [10,0,20,5] gives (10,0) and (20,5). An odd
        // length makes the last pair read past the end and throw, and each call replaces any
        // earlier list.
        for (int i = 0; i < cpArray.Length; i += 2)
        {
            PathControlPointList.Add(new Vector2(cpArray[i], cpArray[i + 1]));
        }
    }

    public ShotStreamData()
    {
        // Other ranges keep their defaults, but shots start at scale 1 and gun fire at (1,1).
        ShotScaleRange = new FloatRange(1);
        GunFireScale = new Vector2(1, 1);
    }
}
}
