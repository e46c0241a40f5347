/*
 * Declares an empty class that holds no state and defines no behavior.
 */
using SyreVel.JnG;
namespace SyreVel.Script
{
	public class ItemBehaviorField
	{
	}
}
