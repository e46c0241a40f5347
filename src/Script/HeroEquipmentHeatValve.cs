/*
 * Vents the hero's heat in bursts of flames. While idle, a delay timer counts down, and once it
 * expires with heat at or above the limit, a throwing phase starts. That phase fires two throws
 * 0.9 s apart; each removes half the heat limit and spawns flames by item level. Flames are
 * created tiny and set to full size on the next Update through a list cleared every frame. After
 * the second throw the delay restarts.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class HeroEquipmentHeatValve : ItemBehaviorScript
{
    PartData _flameData;

    float _flameTimer;
    float _throwTimer;
    float _throwDelay;
    float _heatLimit;
    float _totalDPSFactor;
    int _throwCount;
    bool _isThrowing;

    /// <summary>
    /// The list holds only the flames created during the previous Update; they are grown to full
    /// size and then forgotten.
    /// </summary>
    List<GameObject> _flameList;

    public override void Init()
    {
        base.Init();
        _flameData = GameCore.GetPartData("heat_valve");
        _flameList = GameCore.Allocator.GetGameObjectList();
    }

    public override void StartInSlot()
    {
        base.StartInSlot();
        _isThrowing = false;
    }

    public override void RecalculateParams()
    {
        base.RecalculateParams();
        // The parameters are in milliseconds and percent. A delay of 3000 becomes 3 s, and 100
        // percent makes flame damage equal the hero's total DPS.
        _throwDelay    = Param("delay", 3000) / 1000f;
        _heatLimit     = Param("heat_limit", 30);
        _totalDPSFactor = Param("total_damage_percent", 100) / 100f;
    }

    private void CreateFlame(Vector2 offset, float angle)
    {
        GameObject flame = MyObject.CreateChildByPartData(_flameData, true);
        flame.SetPosition(offset);
        flame.SetRotation(Utils.DegToRad(angle));
        // Starting at 0.01 scale means the flame shows at full size one frame later, when Update
        // sets its scale to 1.
        flame.SetScale(0.01f);
        flame.Damage = _totalDPSFactor * MyHero.GetTotalDPS();
        _flameList.Add(flame);
    }

    public override void Update(float elapsedTime)
    {
        for (int i = _flameList.Count - 1; i >= 0; i--)
        {
            _flameList[i].SetScale(1f);
        }
        _flameList.Clear();

        if (_isThrowing)
        {
            Vector2 offset = new Vector2(25, 0);

            // _throwTimer starts at 0, so the first throw fires on the first update of the phase.
            if (Utils.ChangeValueToTarget(ref _throwTimer, 0, elapsedTime))
            {
                MyObject.PlaySound("hero_heat_valve");
                // Two throws per phase remove the full heat limit in total.
                MyHero.RemoveHeat(_heatLimit / 2);

                // Level 1 throws at 150° and then at 30°. Level 2 throws 150° and 30° both times.
                // Level 3 also adds a -90° flame at (-50,0) on each throw.
                if (_throwCount == 0)
                {
                    CreateFlame(offset, 150);

                    if (MyItem.Level > 1)
                    {
                        CreateFlame(offset, 30);
                    }
                    if (MyItem.Level > 2)
                    {
                        CreateFlame(new Vector2(-50, 0), -90);
                    }

                }
                else
                {

                    if (MyItem.Level == 1)
                    {
                        CreateFlame(offset, 30);
                    }
                    else
                    {
                        CreateFlame(offset, 150);
                    }

                    if (MyItem.Level > 1)
                    {
                        CreateFlame(offset, 30);
                    }
                    if (MyItem.Level > 2)
                    {
                        CreateFlame(new Vector2(-50, 0), -90);
                    }

                }
                _throwTimer = 0.9f;

                _throwCount++;
                // After the second throw the phase ends and the idle delay restarts.
                if (_throwCount > 1)
                {
                    _isThrowing = false;
                    _flameTimer = _throwDelay;
                }
            }
        }
        else if (Utils.ChangeValueToTarget(ref _flameTimer, 0, elapsedTime))
        {
            // If heat is below the limit when the delay expires, the check repeats on later
            // updates until heat reaches it.
            if (MyHero.Heat >= _heatLimit)
            {
                _isThrowing = true;
                _throwTimer = 0;
                _throwCount = 0;
            }
        }
    }
}
}
