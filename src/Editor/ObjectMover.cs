using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    /// <summary>
    /// Object mover
    /// </summary>
    public class ObjectMover
    {
        public GameObject MyObject;
        public float Speed;

        Vector2 _originalPosition;
        Vector2 _originalVelocity;
        Vector2 _centerPosition;
        Vector2 _offset;
        Editor _editor;
        float _radius;
        float _rotation;
        bool _originalIsMovable;
        ObjectMoverModeEnum _mode;

        public ObjectMover(Editor editor)
        {
            _editor = editor;
           
            Speed = 1.0f;
            _radius = 400;
            _mode = ObjectMoverModeEnum.Circle;
        }

        public bool IsActive
        {
            get
            {
                return MyObject != null;
            }
        }

        public void Start(GameObject go)
        {
            if(MyObject != null)
            {
                Stop();
            }

            if(MyObject != go)
            {
                _originalIsMovable = go.IsMovable;
                _originalPosition = go.WorldPosition;
                _originalVelocity = go.Velocity;
                MyObject = go;
                MyObject.SetScreenPosition(new Vector2(GameCore.MainViewPort.Width /2, GameCore.MainViewPort.Height / 2));
                _centerPosition = MyObject.WorldPosition;
                MyObject.IsMovable = true;
                _rotation = 0;
            }
        }

        public void RefresObject(GameObject go)
        {
            if (MyObject != go)
            {
                _originalIsMovable = go.IsMovable;
               
                MyObject = go;
                MyObject.IsMovable = true;
            }
        }

        public void Stop()
        {
            if(MyObject != null)
            {
                MyObject.SetPosition(_originalPosition);
                MyObject.IsMovable = _originalIsMovable;
                MyObject.SetVelocity(_originalVelocity);
                MyObject = null;
            }
        }

        /// <summary>
        /// Next mode
        /// </summary>
        public void NextMode()
        {
            switch(_mode)
            {
                case ObjectMoverModeEnum.Circle:
                    _mode = ObjectMoverModeEnum.Vertical;
                    break;
                case ObjectMoverModeEnum.Vertical:
                    _mode = ObjectMoverModeEnum.Horizontal;
                    break;
                case ObjectMoverModeEnum.Horizontal:
                    _mode = ObjectMoverModeEnum.Circle;
                    break;
            }
        }

        public void Update(float elapsedTime)
        {
            if(MyObject == null)
            {
                return;
            }

            if(MyObject.IsDestroyed)
            {
                MyObject = null;
                return;
            }

            _rotation += Speed * elapsedTime;
            switch(_mode)
            {
                case ObjectMoverModeEnum.Circle:
                    _offset = new Vector2(_radius * Utils.Sin(_rotation), -_radius * Utils.Cos(_rotation));
                    break;
                case ObjectMoverModeEnum.Horizontal:
                    _offset = new Vector2(_radius * Utils.Sin(_rotation), 0);
                    break;
                case ObjectMoverModeEnum.Vertical:
                    _offset = new Vector2(0, -_radius * Utils.Cos(_rotation));
                    break;
            }
            Vector2 backupPos = MyObject.WorldPosition;
            MyObject.SetPosition(_centerPosition + _offset);

            // Update velocity
            if (elapsedTime > 0)
            {
                Vector2 newVel = (MyObject.WorldPosition - backupPos) / elapsedTime;

                MyObject.SetVelocity(newVel);
                MyObject.SetRotation(Utils.GetRotationFromZero(newVel));

            }

           
        }

        
    }
}
