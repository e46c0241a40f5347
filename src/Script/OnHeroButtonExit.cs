/*
 * Starts this behavior's exit on the first update in which the main part's hero holds the FireGuns
 * key.
 */
using SyreVel.JnG;



namespace SyreVel.Script
{
	public class OnHeroButtonExit : ExitStateBehavior
	{
		GameInput.KeyTypeEnum _keyType;
		GameObject _mainPart;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			_keyType = GameInput.KeyTypeEnum.FireGuns;
			_mainPart = MyObject.GetMainPart();
		}

		/// <summary>
		/// Nothing happens while the main part has no hero.
		/// </summary>
		void OnUpdate(float elepsedTime)
		{
			if(_mainPart.MyHero != null && _mainPart.MyHero.KeyDown(_keyType) == true)
			{
				StartExit();
			}
		}
	}
}
