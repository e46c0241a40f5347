/*
 * Toggles the hero's drone centre between no offset and 500 units along X, sliding
 * MyHero.DroneCenterOffset toward the chosen target at 1000 units per second.
 * MyHero.DroneCenterChangingItem works as a shared lock. Activation only takes effect when that
 * lock is null or already this item. The lock is set while the centre moves and cleared on
 * arrival, and while another item holds it, this item's centre marker is hidden. Opening the main
 * or shop menu forces mode 0 and snaps the offset to zero.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceDroneOffset : ItemBehaviorScript
    {
        /// <summary>
        /// Static, so the mode is shared by every instance and survives re-slotting; 0 means no
        /// offset, and any other value means the 500-unit offset.
        /// </summary>
        static int _mode = 0;
        Vector2 _targetOffset;

        GameObject _centerObject;

        public override void StartInSlot()
        {
            // SetMode changes nothing when passed the current mode, so the next line sets the
            // target directly to match _mode.
            SetMode(_mode);
            _targetOffset = _mode == 0 ? new Vector2(0, 0) : new Vector2(500, 0);

            if (_centerObject != null)
                _centerObject.Destroy();

            _centerObject = MyObject.CreateChildByPartData("hero_drone_center");
            _centerObject.IsEnabled = false;

            MyHero.DroneCenterChangingItem = MyItem;
        }

        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
        }

        void SetMode(int mode)
        {
            if (_mode != mode)
            {
                _mode = mode;
                switch (_mode)
                {
                    case 0:
                        _targetOffset = new Vector2(0, 0);
                        MyObject.PlaySound("device_drone_offset_out", 100);
                        break;

                    default:
                        _targetOffset = new Vector2(500, 0);
                        MyObject.PlaySound("device_drone_offset_in", 100);
                        break;
                }
            }
        }

        void OnActivated()
        {
            if (MyHero.DroneCenterChangingItem == null ||
                MyHero.DroneCenterChangingItem == MyItem)
            {
                SetMode(_mode == 0 ? 1 : 0);
                MyHero.DroneCenterChangingItem = MyItem;
            }
        }

        public override void Update(float elapsedTime)
        {
            if (GameCore.IsMainMenuEnabled ||
                GameCore.IsShopMenuEnabled)
            {
                if (_mode != 0)
                {
                    SetMode(0);
                    MyHero.DroneCenterOffset = Vector2.Zero;
                }

                return;
            }

            if (MyHero.DroneCenterChangingItem == MyItem)
            {
                // At 1000 units per second, the full 500-unit swing takes 0.5 seconds.
                if (Utils.ChangeValueToTarget(ref MyHero.DroneCenterOffset, _targetOffset, 1000 * elapsedTime))
                {
                    // After returning to zero the marker is hidden; when it arrives at the 500
                    // offset it stays shown.
                    if (_mode == 0)
                        _centerObject.IsEnabled = false;

                    MyHero.DroneCenterChangingItem = null;
                }
                else
                {
                    _centerObject.IsEnabled = true;
                    // A DroneRadiusFactor of 1 gives scale 1.0, and a factor of 0 gives 0.5.
                    _centerObject.SetScale(0.5f + MyHero.DroneRadiusFactor / 2);
                    _centerObject.SetPosition(MyHero.DroneCenterOffset);
                }
            } 
            else if (MyHero.DroneCenterChangingItem != null &&
                     MyHero.DroneCenterChangingItem != MyItem)
                _centerObject.IsEnabled = false;
        }
    }
}
