/*
 * Shared behavior for the man objects. BehaviorManBase holds state, facing and speed limits, turns
 * facing into sprite flips, caps velocity each update and can replace the object with a spinning
 * salto object. BehaviorKillableMan adds dying: it hooks hit, shock and environment events and,
 * through random rolls, swaps the object for burning, electrocuted, salto, death or drowning
 * objects. Subclasses set _state, _maxSpeed and _switchOffset, and those that move call the base
 * Update after applying their forces so the clamp sees the final velocity.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script.Man
{
    public class BehaviorManBase : BehaviorScript
    {
        /// <summary>
        /// Subclasses set this on their first update, where the starting state is chosen.
        /// </summary>
        protected bool _isInitialized;

        protected ManStateEnum _state;
        protected ManDirectionEnum _direction;
        /// <summary>
        /// Subclasses count this down and pick a new state once it reaches zero or below.
        /// </summary>
        protected float _stateTimer;

        /// <summary>
        /// Per-axis bound used by Update. If never set it stays zero, so Update would clamp all
        /// motion away.
        /// </summary>
        protected Vector2 _maxSpeed;
        /// <summary>
        /// Passed to every SwitchToObject call when this object is replaced.
        /// </summary>
        protected Vector2 _switchOffset;
        protected bool _isImmortal;

        public override void RegisterEvents()
        {
        }

        /// <summary>
        /// Acts only on a change. An immortal object gets the Ruins hit class and no target class,
        /// and a mortal one goes back to the Man classes. While immortal, the hit handlers below
        /// also cancel damage.
        /// </summary>
        public void SetImmortal(bool isImmortal)
        {
            if (_isImmortal != isImmortal)
            {
                _isImmortal = isImmortal;

                if (_isImmortal)
                {
                    MyObject.SetHitAndTargetClass(PhysClass.Ruins, TargetClass.None);
                }
                else
                {
                    MyObject.SetHitAndTargetClass(PhysClass.Man, TargetClass.Man);
                }
            }
        }

        protected static ManDirectionEnum GetRandomDirection()
        {
            // West when the roll returns 1, East for any other result.
            return Utils.GetRandom(1) == 1 ? ManDirectionEnum.West : ManDirectionEnum.East;
        }

        /// <summary>
        /// Clamps velocity between -_maxSpeed and _maxSpeed and writes it back only if it changed.
        /// With _maxSpeed (80, 999), a velocity of (120, -30) becomes (80, -30).
        /// </summary>
        protected virtual void Update(float elapsedTime)
        {
            Vector2 vel = Utils.Clamp(MyObject.Velocity, _maxSpeed * -1f, _maxSpeed);

            if (vel != MyObject.Velocity)
            {
                MyObject.SetVelocity(vel);
            }
        }

        /// <summary>
        /// Pushes along the facing: West gives a negative X force and East a positive one.
        /// </summary>
        protected void ApplyDirectionForceX(float forceX)
        {
            if (_direction == ManDirectionEnum.West)
            {
                MyObject.ApplyForce(-forceX, 0f);
            }
            else
            {
                MyObject.ApplyForce(forceX, 0f);
            }
        }

        /// <summary>
        /// Only the facing is applied here; overrides store the state and set up its animation.
        /// </summary>
        protected virtual void SetState(ManStateEnum state, ManDirectionEnum direction)
        {
            SetDirection(direction);
        }

        /// <summary>
        /// East is drawn flipped horizontally and West unflipped. SetDirectionByFlip follows the
        /// same rule, reading a negative world X scale as East.
        /// </summary>
        protected virtual void SetDirection(ManDirectionEnum direction)
        {
            _direction = direction;

            if (_direction == ManDirectionEnum.East)
            {
                MyObject.SetFlip(true, false);
            }
            else
            {
                MyObject.SetFlip(false, false);
            }
        }

        /// <summary>
        /// Takes the facing from how the placed object is mirrored, so a man spawned flipped keeps
        /// facing the way he is drawn.
        /// </summary>
        protected void SetDirectionByFlip()
        {
            SetDirection(MyObject.WorldScale.X < 0f ? ManDirectionEnum.East : ManDirectionEnum.West);
        }
        
        protected void SwitchDirection()
        {
            SetDirection(_direction == ManDirectionEnum.East ? ManDirectionEnum.West : ManDirectionEnum.East);
        }


        /// <summary>
        /// Replaces this object with a 'man_salto' object, raises it 18 units and gives it velocity
        /// and spin. The sign of force.X sets the side for both the extra horizontal speed and the
        /// spin, and zero counts as positive. With bUseOriginalVelocity the inherited velocity is
        /// kept, a random 200-600 is added on that side and force.Y is added vertically, so force.X
        /// only picks the side. Otherwise the velocity becomes force itself. Returns null if the
        /// switch produced no object.
        /// </summary>
        protected GameObject TurnToSalto(Vector2 force, bool bUseOriginalVelocity)
        {
            GameObject newObject = null;
            
            newObject = MyObject.SwitchToObject("man_salto", true, _switchOffset);

            if (newObject != null)
            {
                int m = force.X < 0f ? -1 : 1;

                newObject.SetPosition(newObject.Position.X, newObject.Position.Y - 18f);

                if (bUseOriginalVelocity)
                {
                    Vector2 vel = new Vector2(newObject.VelocityX + Utils.GetRandom(200, 600, false) * m, newObject.VelocityY + force.Y);
                    newObject.SetVelocity(vel);
                }
                else
                {
                    newObject.SetVelocity(force);
                }

                // Spins at 150 to 400 degrees per second, turning the same way the body is thrown.
                newObject.SetRotationSpeedInDeg(Utils.GetRandom(150, 400, false) * m);
            }

            return newObject;
        }
    }

    /// <summary>
    /// Every hit or shock may turn the man into a burning, electrocuted, salto or death object, and
    /// entering water turns him into a drowning one.
    /// </summary>
    public class BehaviorKillableMan : BehaviorManBase
    {
        /// <summary>
        /// When true, shock hits skip the burn roll. OnHitBegin does not check this field.
        /// </summary>
        protected bool _noBurn;

        public override void RegisterEvents()
        {
            base.RegisterEvents();

            MyObject.OnHitBegin += OnHitBegin;
            MyObject.OnShockHit += OnShockHit;
            MyObject.OnEnvironmentChanged += OnEnvironmentChanged;
        }

        /// <summary>
        /// Horizontal force is clamped to ±750 and then raised to at least 200 in size: -50 becomes
        /// -200, 0 becomes 200 and 900 becomes 750. Vertical force is clamped to ±600.
        /// </summary>
        protected void OnShockHit(DamageTypeEnum damageType, Vector2 physForce, GameObject hittingObject)
        {
            if (_isImmortal) return;

            physForce.X = Utils.Clamp(physForce.X, -750f, 750f);
            //Clamp shock explode force!
            if (physForce.X < 0f && physForce.X > -200f)
            {
                physForce.X = -200f;
            }
            else if (physForce.X >= 0f && physForce.X < 200f)
            {
                physForce.X = 200f;
            }

            physForce.Y = Utils.Clamp(physForce.Y, -600f, 600f);

            // Always negative, with a size of at least 100: a Y force of 40 gives -100, and -500
            // gives -500.
            float maxUpSpeed = -Math.Max(100f, Math.Abs(physForce.Y));

            //Do we want to burn?
            if (!_noBurn)
            {
                if (damageType == DamageTypeEnum.Fire || damageType == DamageTypeEnum.Explosion)
                {
                    // Fire and explosion shocks burn only when this roll returns 0. A second roll
                    // then picks a running burn or the end-of-burn object.
                    if(Utils.GetRandom(3) == 0)
                    {
                        switch(Utils.GetRandom(1))
                        {
                            case 0: MyObject.SwitchToObject("man_burn", false, _switchOffset, SwitchObjectKillModeEnum.Destroy); break;
                            case 1: MyObject.SwitchToObject("man_burn_end", true, _switchOffset); break;
                        }

                        return;
                    }
                }
            }

            if (damageType == DamageTypeEnum.Electric)
            {
                // Electric shocks electrocute on any roll result other than 0.
                if (Utils.GetRandom(2) != 0)
                {
                    MyObject.SwitchToObject("man_electrocute", true, _switchOffset);
                    return;
                }
            }

            //Chance for just death xD
            if(Utils.GetRandom(3) == 0)
            {
                RandomDeath();
            }
            else
            {
                // The throw lies between (X/2, maxUpSpeed/3) and (X, maxUpSpeed). For X 400 and Y
                // -300 that is from (200, -100) to (400, -300). The salto object takes the man's
                // place, so this object is then killed.
                TurnToSalto(Utils.GetRandomVector2(physForce.X / 2f, maxUpSpeed / 3f, physForce.X, maxUpSpeed), false);
                MyObject.Kill();
            }
        }

        /// <summary>
        /// Swaps in one of four death objects: results 0-2 each pick one, and any other result
        /// picks the last. It then adds a blood splash child, moved 18-22 units up and tilted by up
        /// to 0.7 radians either way. Returns null if the switch produced no object.
        /// </summary>
        protected GameObject RandomDeath()
        {
            GameObject newObject;

            switch (Utils.GetRandom(3))
            {
                case 0: newObject = MyObject.SwitchToObject("man_death_explo", true, _switchOffset); break;
                case 1: newObject = MyObject.SwitchToObject("man_death_1", true, _switchOffset); break;
                case 2: newObject = MyObject.SwitchToObject("man_death_2", true, _switchOffset); break;
                default: newObject = MyObject.SwitchToObject("man_death_3", true, _switchOffset); break;
            }

            if (newObject != null)
            {
                GameObject blood_decal = null;

                switch (Utils.GetRandom(1))
                {
                    case 0: blood_decal = newObject.CreateChildByPartData("man_blood_splash_1", false); break;
                    case 1: blood_decal = newObject.CreateChildByPartData("man_blood_splash_2", false); break;
                }
                
                if (blood_decal != null)
                {
                    blood_decal.Position.Y -= Utils.GetRandom(18, 22, false);
                    blood_decal.SetRotation(Utils.GetRandom(-0.7f, 0.7f));
                }
            }

            return newObject;
        }

        /// <summary>
        /// Damage is passed by reference, so an immortal man cancels it by setting it to zero. Zero
        /// or negative damage leaves the man untouched.
        /// </summary>
        protected void OnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            if (_isImmortal)
            {
                damage = 0f;
                return;
            }

            if (damage <= 0f) return;

            //Do we want to burn?
            if(damageType == DamageTypeEnum.Fire || damageType == DamageTypeEnum.Explosion)
            {
                if (Utils.GetRandom(3) == 0)
                {
                    switch (Utils.GetRandom(1))
                    {
                        case 0: MyObject.SwitchToObject("man_burn", false, _switchOffset, SwitchObjectKillModeEnum.Destroy); break;
                        case 1: MyObject.SwitchToObject("man_burn_end", true, _switchOffset); break;
                    }

                    return;
                }
            }


            if (damageType == DamageTypeEnum.Electric)
            {
                if (Utils.GetRandom(2) != 0)
                {
                    MyObject.SwitchToObject("man_electrocute", true, _switchOffset);
                    return;
                }
            }

            // When there is a hitter and the roll returns 0, the salto is thrown along the
            // hitter's horizontal movement (a hitter at rest counts as eastward) and upward by
            // 100-600. The inherited velocity is kept, so the X value only gives the side.
            if (hittingObject != null && Utils.GetRandom(2) == 0)
            {
                TurnToSalto(new Vector2(Utils.GetRandom(100, 600, false) * (hittingObject.Velocity.X >= 0f ? 1 : -1), Utils.GetRandom(-100, -600, false)), true);
                MyObject.Kill();
            }
            else
            {
                RandomDeath();
            }
        }

        private void OnEnvironmentChanged(EnvironmentEnum env)
        {
            if (env == EnvironmentEnum.Water)
            {
                // Entering water swaps in a drowning object, and its velocity is divided by 2.5:
                // (250, 100) becomes (100, 40).
                GameObject newObject = MyObject.SwitchToObject("man_drown", false, _switchOffset, SwitchObjectKillModeEnum.Destroy);
                if (newObject != null)
                {
                    newObject.SetVelocity(newObject.Velocity / 2.5f);
                }
            }
        }
    }

}
