/*
 * Holds a 2D position, scale, rotation and color that can be chained to a parent, and derives
 * world values and the effective color from that chain. World position, rotation and scale come
 * from GetComplexWorldTransformation, which builds an allocator transformation once and reuses it
 * until ResetPrecalculations or ClearTransformation returns it. Any move of this object or an
 * ancestor therefore needs a reset before world values are read again. The Color getter likewise
 * mixes the own color with the parent's according to ColorMode.
 */
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class Transformation
    {
        // [0, 0] = keskellä
        public Vector2 Position;

        // Skaalauskertoimet, 1.0f == 100%
        public Vector2 Scale;

        // Rotaatio radiaaneina
        public float Rotation;

        // Jätetäänkö vanhempi rotaatio huomiotta
        public bool IsRotationFixed;

        /// <summary>
        /// The own color; the Color getter may return a value derived from the parent instead,
        /// while GetMyColor and ColorValue return this field.
        /// </summary>
        private Color _color;

        public ColorMode ColorMode;

        public Transformation ParentTransformation;

        // Change parent (set null to set parent as absolute coordinates)
        public void ChangeParentTransformation(Transformation parentTrans)
        {
            // Clearing the cache first makes the world values read below current.
            ResetPrecalculations();
            // When detaching, the current world position, scale and rotation are baked into the
            // local values. When attaching with no previous parent, only Position is converted
            // into the new parent's space, while scale and rotation stay as they are. Switching
            // from one parent to another keeps the local values unchanged.
            if (parentTrans == null)
            {
                if (ParentTransformation != null)
                {
                    var trans = GameCore.Allocator.GetTransformation();
                    trans.SetTransformation(this.WorldTransformation);
                    this.SetTransformation(trans);
                    GameCore.Allocator.DeleteTransformation(trans);
                }
            }
            else if (ParentTransformation == null)
            {
                Position = parentTrans.GetRelativePosition(Position);
            }

            ParentTransformation = parentTrans;
        }

        // Detach from parent
        public void DetachFromParentTransformation()
        {
            if (ParentTransformation == null)
                return;

            // Copying the effective color into the own color and switching to Local keeps the
            // object looking the same once the parent link is gone.
            _color = Color;
            ColorMode = ColorMode.Local;
            ChangeParentTransformation(null);
            ResetPrecalculations();
        }

        public Vector2 GetRelativePosition(Vector2 worldPosition)
        {
            // Reverses the world mapping: subtract the world position, rotate back, divide by
            // world scale, e.g. world position (10, 0), rotation 0 and scale 2 map the world point
            // (14, 0) to (2, 0).
            return Vector2.Transform(
                worldPosition - WorldPosition,
                Matrix.CreateRotationZ(-WorldRotation) *
                Matrix.CreateScale(1f / WorldScale.X, 1f / WorldScale.Y, 0f));
        }

        public virtual Color Color
        {
            get
            {
                if (ParentTransformation != null)
                {
                    // Modes not listed here, and any mode without a parent, fall through to the
                    // own color.
                    switch (ColorMode)
                    {
                        case ColorMode.ParentRGBA:
                            return ParentTransformation.Color;

                        case ColorMode.ParentRGBA2:
                            // Alpha is the parent's alpha scaled by the own alpha fraction, e.g.
                            // parent 200 and own 128 give (int)(200 × 0.502) = 100.
                            return new Color(ParentTransformation.Color, (int)(ParentTransformation.Alpha * (_color.A / 255f)));

                        case ColorMode.ParentAlpha:
                            return new Color(_color.R, _color.G, _color.B, (byte)(ParentTransformation.Alpha * (_color.A / 255f)));

                        case ColorMode.ParentRGB:
                            Color color = ParentTransformation.Color;
                            color.A = _color.A;
                            return color;
                    }
                }
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public Color GetMyColor()
        {
            return _color;
        }

        /// <summary>
        /// Reading returns the effective alpha, which may come from the parent, while writing sets
        /// only the own alpha.
        /// </summary>
        public byte Alpha
        {
            get
            {
                return Color.A;
            }
            set
            {
                _color.A = value;
            }
        }

        public Color ColorValue
        {
            get
            {
                return _color;
            }
        }

        public void SetColorRGB(byte R, byte G, byte B)
        {
            _color.R = R;
            _color.G = G;
            _color.B = B;
        }

        /// <summary>
        /// Luo transformaation, jonka skaalaus = [1, 1], rotaatio = 0 ja annettu sijainti.
        /// </summary>
        public static Transformation CreateByPosition(float x, float y)
        {
            var trans = GameCore.Allocator.GetTransformation();
            trans.Position = new Vector2(x, y);
            return trans;
        }

        /// <summary>
        /// Luo transformaation, jonka skaalaus = [1, 1], rotaatio = 0 ja annettu sijainti.
        /// </summary>
        public static Transformation CreateByPosition(Vector2 pos)
        {
            var trans = GameCore.Allocator.GetTransformation();
            trans.Position = pos;
            return trans;
        }

        /// <summary>
        /// Luo paikallisen muunnosmatriisin
        /// </summary>
        public virtual Matrix GetLocalMatrix()
        {
            // Scale is applied first, then rotation, then translation, since XNA matrices multiply
            // row vectors left to right.
            return
                Matrix.CreateScale(Scale.X, Scale.Y, 1f) *
                Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateTranslation(Position.X, Position.Y, 0f);
        }

        /// <summary>
        /// Luo paikallisen muunnosmatriisin huomioiden myös mahdolliset obj-puun vanhemmat
        /// </summary>
        public virtual Matrix WorldMatrix
        {
            get
            {
                // The reference check stops a self-parented object from recursing forever. With
                // IsRotationFixed only the parent's world scale and position are applied, so the
                // child ignores the parent's rotation.
                if (ParentTransformation != null && (object)ParentTransformation != (object)this)
                {
                    if (IsRotationFixed)
                    {
                        return GetLocalMatrix() *
                                Matrix.CreateScale(ParentTransformation.WorldScale.X, ParentTransformation.WorldScale.Y, 1f) *
                                Matrix.CreateTranslation(ParentTransformation.WorldPosition.X, ParentTransformation.WorldPosition.Y, 0f);
                    }
                    else return GetLocalMatrix() * ParentTransformation.WorldMatrix;
                }
                return GetLocalMatrix();
            }
        }

        public Transformation WorldTransformation
        {
            get
            {
                // Without a parent this returns the object itself, so writing to the result
                // changes this object.
                if (ParentTransformation == null)
                    return this;
                return GetComplexWorldTransformation();
            }
        }

        public virtual Transformation GetComplexWorldTransformation()
        {
            if (_precalculatedWorldTransformation == null)
            {
                Transformation parentTransform = ParentTransformation.WorldTransformation;
                _precalculatedWorldTransformation = GameCore.Allocator.GetTransformation();
                // Fixed-rotation children only scale and offset their local position by the
                // parent's world values; the others go through the full parent world matrix.
                _precalculatedWorldTransformation.Position = IsRotationFixed
                    ? Position * parentTransform.Scale + parentTransform.Position
                    : Vector2.Transform(Position, ParentTransformation.WorldMatrix);
                _precalculatedWorldTransformation.Rotation = Rotation;
                // Each negative parent scale axis mirrors the rotation to 2π − r, so flipping both
                // axes gives back r; the parent's rotation is then added.
                if (IsRotationFixed == false)
                {
                    if (parentTransform.Scale.X < 0)
                        _precalculatedWorldTransformation.Rotation = MathHelper.TwoPi - _precalculatedWorldTransformation.Rotation;

                    if (parentTransform.Scale.Y < 0)
                        _precalculatedWorldTransformation.Rotation = MathHelper.TwoPi - _precalculatedWorldTransformation.Rotation;

                    _precalculatedWorldTransformation.Rotation += parentTransform.Rotation;
                }
                // Scale multiplies per component, e.g. (2, 1) under a parent scale of (−1, 3)
                // gives (−2, 3).
                _precalculatedWorldTransformation.Scale = this.Scale * parentTransform.Scale;
            }
            return _precalculatedWorldTransformation;
        }

        public Vector2 WorldPosition { get { return WorldTransformation.Position; } }
        public float WorldRotation { get { return WorldTransformation.Rotation; } }
        public Vector2 WorldScale { get { return WorldTransformation.Scale; } }

        /// <summary>
        /// Cached world result from the allocator; ResetPrecalculations gives it back and sets the
        /// field to null.
        /// </summary>
        public Transformation _precalculatedWorldTransformation;
        public void ResetPrecalculations()
        {
            if (_precalculatedWorldTransformation != null)
            {
                GameCore.Allocator.DeleteTransformation(_precalculatedWorldTransformation);
                _precalculatedWorldTransformation = null;
            }
        }

        public Transformation()
        {
            ClearTransformation(true);
        }

        /// <summary>
        /// Besides resetting the local values and setting the own color to White, this returns any
        /// cached world transformation to the allocator.
        /// </summary>
        public void ClearTransformation(bool isInit)
        {
            Position = Vector2.Zero;
            Scale = Vector2.One;
            Rotation = 0;
            IsRotationFixed = false;
            Color = Color.White;
            ColorMode = ColorMode.Local;
            ParentTransformation = null;
            if (_precalculatedWorldTransformation != null)
            {
                GameCore.Allocator.DeleteTransformation(_precalculatedWorldTransformation);
                _precalculatedWorldTransformation = null;
            }
        }

        /// <summary>
        /// Copies only position, scale and rotation; color, color mode and parent keep their
        /// defaults.
        /// </summary>
        public Transformation(Transformation transformation)
        {
            ClearTransformation(true);
            SetTransformation(transformation);
        }

        public virtual void SetTransformation(Transformation transformation)
        {
            this.Position = transformation.Position;
            this.Scale = transformation.Scale;
            this.Rotation = transformation.Rotation;
        }

        /// <summary>
        /// A null layer leaves the position unchanged.
        /// </summary>
        public static void ConvertToScreen(ref Transformation trans, Layer layer)
        {
            if (layer != null)
                trans.Position = layer.MyLevel.Camera.LayerPosToScreen(trans.Position, layer);
        }
    }
}
