/*
 * Makes an item's shots follow the ship's movement after they are fired. ApplyToItem enables bond
 * shots on the item's weapon and subscribes OnShotStart, which records each new shot together with
 * the firing stream's rotation at that moment. Every Update then pushes each recorded shot by the
 * controlled object's velocity, scaled per axis by the firing direction, and drops shots that have
 * been destroyed. RecalculateParams must run before any shot starts, because it creates the list
 * that OnShotStart fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class GemMagnetrix : ItemBehaviorScript
{
    /// <summary>
    /// Pairs a live shot with the world rotation its stream had when it fired.
    /// </summary>
    private struct GemBondData
    {
        public GameObject ShotObject;
        public float StartRotation;
    }

    private List<GemBondData> _shotList;

    public override void StartInSlot()
    {
        base.StartInSlot();

    }

    public override void RecalculateParams()
    {
        base.RecalculateParams();
        // Replacing the list forgets every shot tracked so far.
        _shotList = new List<GemBondData>();
    }

    public override void ApplyToItem(HeroItem item)
    {
        if (item != null)
        {
            ItemWeapon behavior = item.GetBehaviorByType(typeof(ItemWeapon)) as ItemWeapon;
            // Checking the flag first keeps a second application from subscribing the handler
            // twice.
            if (behavior != null && !behavior.IsEnabledBondShot)
            {
                behavior.IsEnabledBondShot = true;
                behavior.OnShotStart += OnShotStart;
            }
        }
    }

    void OnShotStart(GameObject shotObject, ShotStream stream)
    {
        GemBondData data = new GemBondData();
        data.ShotObject = shotObject;
        data.StartRotation = stream.MyObject.WorldRotation;
        _shotList.Add(data);
    }

    public override void Update(float elapsedTime)
    {
        base.Update(elapsedTime);

        GameObject controlled = MyHero.GetControlledObject();

        // The loop walks backward so RemoveAt does not shift entries that are still to be visited.
        for (int i = _shotList.Count - 1; i >= 0; i--)
        {
            GemBondData data = _shotList[i];

            // Destroyed shots are removed here and nowhere else.
            if (data.ShotObject.IsDestroyed)
            {
                // lost object so remove from list
                _shotList.RemoveAt(i);
            }
            else if (controlled.Velocity != Vector2.Zero)
            {
                // apply offset movement by ship velocity
                Vector2 offset = new Vector2(
                    Math.Abs(Utils.Cos(data.StartRotation)) * controlled.VelocityX,
                    Math.Abs(Utils.Sin(data.StartRotation)) * controlled.VelocityY) * elapsedTime;

                // Path-driven shots are moved through their path, while physics-driven shots are
                // repositioned from the rigid body's world position. A shot with neither does not
                // move.
                if (data.ShotObject.MyPath != null)
                {
                    data.ShotObject.MyPath.Move(offset);   
                }
                else if (data.ShotObject.RigidBody != null)
                {
                    data.ShotObject.SetPosition(
                        data.ShotObject.RigidBody.WorldPosition.X + offset.X,
                        data.ShotObject.RigidBody.WorldPosition.Y + offset.Y);
                }
            }


        }
    }
}
}
