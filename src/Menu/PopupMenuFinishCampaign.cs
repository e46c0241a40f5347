/*
 * Runs the modal yes/no dialog asking whether to finish the campaign, with Continue and Stay
 * buttons centred under the question text. Show fills the texts, centres the dialog, clears
 * pending input and pauses music; each Update handles cancel and left/right navigation, then
 * passes the dialog's colour and time to both buttons. Continue finishes the campaign before
 * hiding; both choices then open the loading screen. Cancelling only hides the dialog and resumes
 * the music unless the game is paused.
 */
using Microsoft.Xna.Framework;

using SyreVel.JnG;


namespace SyreVel.Menu
{


 public class PopupMenuFinishCampaign : PopupDialog
 {
  private Button _buttonContinue;
  private Button _buttonStay;

  private string _yesNoQuestionText;

  // -------------------------

  public PopupMenuFinishCampaign(ShopMenu shopMenu) : base(shopMenu)
  {
   Init();
  }

  public override void Init()
  {
   base.Init();

   _atlasBgr = _shopMenu.AtlasYesNoDialog;

   _buttonContinue = new Button(_shopMenu, ShopButtonType.Normal);
   _buttonContinue.OnClick += OnContinueButtonClick;
   _buttonContinue.HasPressEffectEnabled = true;
   _buttonContinue.ParentTransformation = this;
   // The buttons sit half a button width left and right of the dialog centre, 110 units below it.
   _buttonContinue.Position = new Vector2(-_buttonContinue.Width / 2, 110);

   _buttonStay = new Button(_shopMenu, ShopButtonType.Normal);
   _buttonStay.OnClick += OnStayButtonClick;
   _buttonStay.HasPressEffectEnabled = true;
   _buttonStay.ParentTransformation = this;
   _buttonStay.Position = new Vector2(_buttonStay.Width / 2, 110);
  }

  void OnStayButtonClick(Button button)
  {
   SetState(ShopMenuState.Hidden);

   GameJnG.LoadingScreen.Show(null, true);
  }

  void OnContinueButtonClick(Button button)
  {
   // The campaign is finished before the dialog hides and the loading screen appears; Stay skips
   // only this step.
   GameJnG.FinishCampaign();
   SetState(ShopMenuState.Hidden);

   GameJnG.LoadingScreen.Show(null, true);
  }

  public void SetTexts()
  {
   _yesNoQuestionText = TextBundle.GetText("yes_no_finish_campaign");

   _buttonStay.Caption = TextBundle.GetText("button_stay");
   _buttonContinue.Caption = TextBundle.GetText("button_continue");
  }

  // --------------------------------------


  public override void Show()
  {
   base.Show();
   SetTexts();

   _shopMenu.Cursor.UpdatePosition();
   _shopMenu.Cursor.IsPositionChanged = false;
   // Pending key presses are cleared so the key that opened the dialog does not also act on it.
   _shopMenu.ShopInput.CancelKeyPressed();


   Position.X = 960f;
   Position.Y = 540f;

   // Keyboard users start with nothing selected; other controllers start on Continue so a button
   // is ready to confirm.
   if(_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
   {
    _buttonContinue.SetUnselected();
   }
   else
   {
    _buttonContinue.SetSelected();
   }

   GameCore.SoundSystem.PauseMusic();
   GameCore.PlaySound("menu_yesno_show", 100);
  }


  private void ParseInput()
  {

   // Right click, or the cancel key while the console is closed, closes the dialog without
   // choosing; music resumes only if the game is not paused.
   if(GameInput.MousePressed(GameInput.MouseButton.Right)
       || (!GameCore.Console.IsActive && _shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true)))
   {
    Hide();
    if(!GameCore.IsPaused)
    {
     GameCore.SoundSystem.ResumeMusic();
    }
    return;
   }


   // Left and right both swap the selection between the two buttons; with neither selected they
   // pick Continue.
   if(_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveLeft))
   {
    if(_buttonStay.IsSelected)
    {
     _buttonStay.Unselect();
     _buttonContinue.Select(true);
    }
    else if(_buttonContinue.IsSelected)
    {
     _buttonContinue.Unselect();
     _buttonStay.Select(true);
    }
    else
    {
     _buttonContinue.Select(true);
    }

   }
   else if(_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveRight))
   {
    if(_buttonStay.IsSelected)
    {
     _buttonStay.Unselect();
     _buttonContinue.Select(true);
    }
    else if(_buttonContinue.IsSelected)
    {
     _buttonContinue.Unselect();
     _buttonStay.Select(true);
    }
    else
    {
     _buttonContinue.Select(true);
    }
   }
   else
   {
    if(!_buttonStay.IsSelected && !_buttonContinue.IsSelected)
    {
     if(_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveUp) ||
       _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown))
     {
      _buttonContinue.Select(true);
     }
    }
   }

  }


  public override void Update(float elapsedTime)
  {

   base.Update(elapsedTime);

   ParseInput();



   // Buttons take the dialog's colour so they fade together with it.
   _buttonStay.Color = Color;
   _buttonStay.Update(elapsedTime);
   _buttonContinue.Color = Color;
   _buttonContinue.Update(elapsedTime);
  }

  public override void Draw()
  {
   _shopMenu.SpriteBatchBegin(true);

   base.Draw();


   // Text is null until SetTexts runs from Show.
   if(_yesNoQuestionText != null)
   {
    // The question is centred 80 units above the dialog centre, wrapped at 500 units, with its
    // alpha taken from the dialog colour.
    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
     _yesNoQuestionText,
     WorldPosition.X,
     WorldPosition.Y - 80f,
     new Vector2(0.8f),
     null,
     TextAlign.Center, 500,
     Color.A / 255f, 40f, BlendModeEnum.Normal);
   }


   _buttonStay.Draw();
   _buttonContinue.Draw();

   _shopMenu.SpriteBatchEnd(true);
  }

 }


}
