/*
 * Launch data for a hero shot: its index, path speed and start object.
 */
namespace SyreVel.Script.HeroShot {
    public class HeroShotData {
        public long Number;
        public float Speed;
        public GameObject StartObject;
    }
}
