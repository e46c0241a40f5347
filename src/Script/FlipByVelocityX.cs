/*
 * Each update, mirrors the object so its X scale sign is opposite to its horizontal velocity; zero
 * velocity leaves it unchanged.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class FlipByVelocityX : BehaviorScript
    {
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        private void Update(float elapsedTime)
        {   
            if (MyObject.Scale.X > 0 && MyObject.Velocity.X > 0 || MyObject.Scale.X < 0 && MyObject.Velocity.X < 0)
            {
                MyObject.SetScale(new Vector2(MyObject.Scale.X * -1, MyObject.Scale.Y));
            }
        }
    }
}
