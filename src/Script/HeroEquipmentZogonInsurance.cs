/*
 * Drops an insurance deployer near the screen when the ship is badly damaged. Update counts a
 * cooldown down and, once the ship is at 25% HP or less, the cooldown has expired and the global
 * insurance count is not positive, spawns the deployer and bumps that count. The cooldown is
 * cleared whenever a level begins.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class HeroEquipmentZogonInsurance : ItemBehaviorScript
{
    public static int INSURANCE_PRICE = 500;

    private PartData _deployerData;
    private float _deployTimer;

    public override void Init()
    {
        base.Init();
        _deployerData = GameCore.GetPartData("zogon_insurance_deployer");
    }

    public override void RegisterEvents()
    {
        base.RegisterEvents();
        MyLevel.OnLevelBegin += OnLevelBegin;
    }

    private void OnLevelBegin()
    {
        // Clearing the timer makes a deployment available right at level start.
        _deployTimer = 0;
    }

    public override void Update(float elapsedTime)
    {
        _deployTimer -= elapsedTime;

        if (MyHero.ShipHPPercent <= 0.25f && _deployTimer <= 0 && GameJnG.ZogonInsuranceCount <= 0)
        {
            // The spawn point is the nearest safe position to 960 units ahead of the camera's X.
            Vector2 pos = MyLevel.GetNearestSafePosition(MyLevel.Camera.Position.X + 960);
            MyLevel.LastMainLayer.CreateObjectByPartData(_deployerData, pos, Vector2.One, 0, 1, true);
            GameJnG.ZogonInsuranceCount++;
            // The 60 s cooldown and the incremented global count both block another deployment
            // right away.
            _deployTimer = 60;
        }

    }

}
}
