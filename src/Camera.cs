/*
 * Tracks a 2D camera's position, zoom, rotation and screen shake for one level. It builds the
 * matrices that map positions between screen space and each layer, where a layer's ScrollFactor
 * scales the camera position for parallax. Update eases zoom, pan and quake over time. SetLayer
 * then rebuilds the matrices and cached corners for that layer, and keeps them as the main-layer
 * matrices when the layer is the level's main layer. Origin and the screen corners come from the
 * viewport given to SetViewPort.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace SyreVel
{
    public class Camera
    {
        public float Rotation { get; set; }
        public Vector2 Position;
        public float Zoom;
        /// <summary>
        /// The current-layer pair changes on every SetLayer call with a layer; the main-layer pair
        /// changes only when the main layer is set.
        /// </summary>
        public Matrix ScreenMatrixCurrentLayer;
        public Matrix ScreenMatrixMainLayer;
        public Matrix WorldMatrixMainLayer;
        public Matrix WorldMatrixCurrentLayer;

        public Vector2 Origin;
        public Vector2 ScreenCenterOffset;
        public Vector2 Scale;

        /// <summary>
        /// Refreshed by UpdateMatrices: the viewport corners and center expressed in the current
        /// layer's coordinates.
        /// </summary>
        public Vector2 ScreenTopLeftInWorld;
        public Vector2 ScreenBottomRightInWorld;
        public Vector2 ViewTopLeftOnScreen;
        public Vector2 ViewBottomRightOnScreen;
        public Vector2 ViewTopLeftInWorld;
        public Vector2 ViewBottomRightInWorld;
        public Vector2 ScreenCenterInWorld;

        public GameLevel MyLevel { get; private set; }

        public Layer MyLayer { get; private set; }

        private Viewport _viewPort;
        private float _targetZoom;
        private float _zoomSpeed;
        private Vector2 _targetPos;
        private float _panSpeed;
        /// <summary>
        /// When true, zoom easing uses GameCore.FrameTime instead of the elapsed time passed to
        /// Update.
        /// </summary>
        private bool _useFrameTime;
        /// <summary>
        /// Remaining quake strength, decayed toward 0 in Update; it scales the shake amplitude.
        /// </summary>
        private float _quakeTimer;
        private float _quakeAngle;

        public Vector2 QuakeOffset;

        public Camera(GameLevel level)
        {
            MyLevel = level;
            Rotation = 0;
            Zoom = 1.0f;
            _targetZoom = Zoom;
            _panSpeed = 0;
            Position = Vector2.Zero;
            Scale = Vector2.One;
        }

        /// <summary>
        /// Quake mode 0 ignores the call, and mode 1 halves the clamped 0..100 power. A new quake
        /// only raises the remaining strength, so quakes never add up, and a weaker one during a
        /// stronger one has no effect.
        /// </summary>
        public void AddQuake(float power)
        {
            if(Options.QuakeMode > 0)
            {
                power = Utils.Clamp(power, 0, 100);
                if (Options.QuakeMode == 1)
                {
                    power /= 2f;
                }
                if (_quakeTimer < power)
                {
                    _quakeTimer = power;
                }
            }
        }

        public void StopQuake()
        {
            _quakeTimer = 0;
            _quakeAngle = 0;
            QuakeOffset = Vector2.Zero;
        }

        public void Update(float elapsedTime)
        {
            float calculationTime = elapsedTime;
            if(_useFrameTime)
            {
                calculationTime = GameCore.FrameTime;
            }
            Utils.ChangeValueToTarget(ref Zoom, _targetZoom, _zoomSpeed * calculationTime);

            

            // The strength falls by 100 per second of elapsedTime. While this call reports false,
            // the offset follows two sine waves: X runs at 1.4 times the Y frequency, with
            // amplitudes of a third and a half of the strength.
            if (!Utils.ChangeValueToTarget(ref _quakeTimer, 0, 100 * elapsedTime))
            {
                _quakeAngle += 55f * elapsedTime;
                QuakeOffset.X = (float)Math.Sin(_quakeAngle * 1.4f) * _quakeTimer / 3f;
                QuakeOffset.Y = (float)Math.Sin(_quakeAngle) * _quakeTimer / 2f;
                // Outside the editor, the vertical shake is limited so the shaken view stays
                // between 0 and the level height. E.g. at Position.Y 0, an offset of 5 is reset to
                // 0.
                if (GameCore.IsEditorEnabled == false)
                {
                    if (Position.Y - QuakeOffset.Y < 0)
                    {
                        QuakeOffset.Y = Position.Y;
                    }
                    else if (Position.Y + GameCore.VIRTUAL_SCREEN_HEIGHT - QuakeOffset.Y > MyLevel.Size.Y)
                    {
                        QuakeOffset.Y = Position.Y + GameCore.VIRTUAL_SCREEN_HEIGHT - MyLevel.Size.Y;
                    }
                }
            }
            else
            {
                QuakeOffset = Vector2.Zero;
            }

            if (_panSpeed > 0 && _targetPos != Position)
            {
                // Speed grows with distance but never drops below 3000 per second. panSpeed 6000
                // gives 3000 at distance 1500 and 12000 at distance 6000. The pan stops once the
                // helper reports true.
                float distanceFaktor = Math.Max(3000f, _panSpeed * (Utils.GetDistance(Position, _targetPos) / 3000f));
                if(Utils.ChangeValueToTarget(ref Position, _targetPos, distanceFaktor * elapsedTime))
                {
                    _panSpeed = 0;
                } 
            }
        }

        public void ZoomTo(float targetZoom, float zoomSpeed, bool useFrameTime = true)
        {
            _targetZoom = targetZoom;
            _zoomSpeed = zoomSpeed;
            _useFrameTime = useFrameTime;
        }

        public void SetZoom(float zoom)
        {
            // Applies the zoom at once and cancels any easing started by ZoomTo.
            Zoom = zoom;
            _targetZoom = zoom;
            _zoomSpeed = 0;
        }

        public void PanTo (Vector2 targetPos, float panSpeed, bool useFrameTime)
        {
            _targetPos = targetPos;
            _panSpeed = panSpeed;
            _useFrameTime = useFrameTime;
        }

        public void SetViewPort(Viewport viewPort)
        {
            // Origin is the viewport center, around which both scaling and rotation happen.
            Scale = GameCore.VirtualAspectRatio;
            _viewPort = viewPort;
            Origin = new Vector2(_viewPort.Width / 2f, _viewPort.Height / 2f);
        }

        public void SetLayer(Layer layer)
        {
            // A null layer clears MyLayer but leaves the previous matrices in place.
            if(layer != null)
            {
                UpdateMatrices(layer);
            }
            MyLayer = layer;
        }

        /// <summary>
        /// Maps screen to layer: undoes origin, virtual scale, zoom and rotation, then adds the
        /// layer-scaled camera position. Unlike the world matrix, it does not include QuakeOffset.
        /// </summary>
        private Matrix GetLayerScreenMatrix(Layer layer)
        {
            return Matrix.CreateTranslation(new Vector3(-Origin, 0f)) *
                   Matrix.CreateScale(1 / Scale.X, 1 / Scale.Y, 1) *
                   Matrix.CreateScale(1 / Zoom, 1 / Zoom, 1) *
                   Matrix.CreateRotationZ(-Rotation) *
                   Matrix.CreateTranslation(new Vector3(Origin / Scale, 0f)) *
                   Matrix.CreateTranslation(new Vector3(Position * layer.ScrollFactor - GameCore.ScreenCenterOffset / Scale, 0));
        }

        private void UpdateMatrices(Layer layer)
        {
            WorldMatrixCurrentLayer = GetLayerWorldMatrix(layer);
            ScreenMatrixCurrentLayer = GetLayerScreenMatrix(layer);

            ScreenTopLeftInWorld = ScreenPosToCurrentLayer(Vector2.Zero);
            ScreenBottomRightInWorld = ScreenPosToCurrentLayer(new Vector2(_viewPort.Width - 1, _viewPort.Height - 1));
            ScreenCenterInWorld = ScreenPosToCurrentLayer(new Vector2(_viewPort.Width / 2, _viewPort.Height / 2));

            ViewTopLeftOnScreen = MainLayerPosToScreen(Position - QuakeOffset);
            // The view covers a fixed 1920 by 1080 area starting at the shaken Position, whatever
            // the viewport size.
            ViewBottomRightOnScreen = MainLayerPosToScreen(Position - QuakeOffset + new Vector2(1919f, 1079f));

            ViewTopLeftInWorld = Position*layer.ScrollFactor;
            ViewBottomRightInWorld = ViewTopLeftInWorld + new Vector2(1919f, 1079f);

            if (layer == MyLevel.MainLayer)
            {
                WorldMatrixMainLayer = WorldMatrixCurrentLayer;
                ScreenMatrixMainLayer = ScreenMatrixCurrentLayer;
            }
        }

        /// <summary>
        /// Maps layer to screen: shifts by the parallax-scaled, shaken camera position, rotates and
        /// scales around the origin, then moves to the origin. A null layer maps positions
        /// unchanged.
        /// </summary>
        private Matrix GetLayerWorldMatrix(Layer layer)
        {
            if (layer == null)
            {
                return Matrix.Identity;
            }
            return Matrix.CreateTranslation(new Vector3(-(Position - QuakeOffset) * layer.ScrollFactor + GameCore.ScreenCenterOffset/Scale, 0)) *
                   Matrix.CreateTranslation(new Vector3(-Origin/Scale, 0f)) *
                   Matrix.CreateRotationZ(Rotation) *
                   Matrix.CreateScale(Zoom * Scale.X, Zoom * Scale.Y, 1) *
                   Matrix.CreateTranslation(new Vector3(Origin, 0f));
        }

        public Vector2 LayerPosToScreen(Vector2 position, Layer layer)
        {
            return Vector2.Transform(position, GetLayerWorldMatrix(layer));
        }

        public Vector2 CurrentLayerPosToScreen(Vector2 position)
        {
            return Vector2.Transform(position, WorldMatrixCurrentLayer);
        }

        public Vector2 MainLayerPosToScreen(Vector2 position)
        {
            return Vector2.Transform(position, WorldMatrixMainLayer);
        }

        public Vector2 ScreenPosToCurrentLayer(Vector2 position)
        {
            return Vector2.Transform(position, ScreenMatrixCurrentLayer);
        }

        public Vector2 ScreenPosToMainLayer(Vector2 position)
        {
            return Vector2.Transform(position, ScreenMatrixMainLayer);
        }

        public Vector2 ScreenPosToLayer(Vector2 position, Layer layer)
        {
            return Vector2.Transform(position, GetLayerScreenMatrix(layer));
        }

        /// <summary>
        /// Tests only the horizontal extent of the current layer's screen area; the vertical
        /// position is not checked.
        /// </summary>
        public bool IsPointOnScreen(Vector2 position)
        {
            return position.X <= ScreenBottomRightInWorld.X && position.X >= ScreenTopLeftInWorld.X;
        }
    }
}
