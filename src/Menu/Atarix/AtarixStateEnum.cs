/*
 * States of the Atarix panel's animation: hidden, showing, hiding and visible.
 */
namespace SyreVel.Menu.Atarix
{
	public enum AtarixStateEnum
	{
		Hidden,
		Showing,
		Hidding,
		Visible
	}
}
