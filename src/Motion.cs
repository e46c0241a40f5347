/*
 * Holds a velocity, acceleration, rotation speed and damping for a moving object. Update
 * integrates acceleration into velocity and then applies damping; Clone copies all four fields.
 */
namespace SyreVel
{
  using Microsoft.Xna.Framework;

  public class Motion
  {
    public Vector2 Velocity;
    public Vector2 Acceleration;
    public float RotationSpeed;
    public float Damping;

    public Motion Clone()
    {
      return new Motion()
      {
        Velocity = this.Velocity,
        Acceleration = this.Acceleration,
        RotationSpeed = this.RotationSpeed,
        Damping = this.Damping

      };
    }

    internal void Update(float elapsedTime)
    {
      this.Velocity = this.Velocity + this.Acceleration * elapsedTime;
      if (this.Damping != 0)
      {
        // The step passed toward zero scales with the frame time. For example, Damping 4 over 0.25
        // s gives a step of 1.
        Utils.ChangeValueToTarget(ref this.Velocity, Vector2.Zero, this.Damping * elapsedTime);
      }
    }
  }



}
