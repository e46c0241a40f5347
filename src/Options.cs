/*
 * Holds the game's settings as static fields and moves them between memory and a line-based
 * key/value options file. SetDefaults resets them in groups through SetDefaultsAudioVideo and
 * SetDefaultsGame, and SetDefaultControllers assigns players to detected gamepads. Load walks the
 * file line by line, converts and clamps known keys into the fields, and hands each line it does
 * not skip to GameInput. Save writes the settings back, converting scaled values into the integer
 * units Load expects, and lets GameInput write its own section.
 */
namespace SyreVel
{
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Input;
  using SyreVel.Sound;

  public static class Options
  {
    /// <summary>
    /// The field initializer and the font_scale fallback in Load use the big scale, but SetDefaults
    /// sets the small one.
    /// </summary>
    public const float FONT_SCALE_BIG = 1.4f;
    public const float FONT_SCALE_SMALL = 1.1f;

    /// <summary>
    /// Load clamps this to 0..2.
    /// </summary>
    public static int SoundPanningLevel = 2;
    public static float MusicVolume;
    public static float SoundVolume;
    public static int ScreenResolutionWidth;
    public static int ScreenResolutionHeight;
    public static int LevelOfDetails = 3;

    public static int QuakeMode = 2;
    public static int MaxFPS = 200;

    public static bool FullScreen = true;
    public static bool UseDistortionShader;
    public static bool VSync;
    public static bool WarningTexts = true;
    public static bool HwFullScreen;
    public static GamePadDeadZone GamePadDeadZoneMode;
    public static int StartCameraZoom;
    public static int StartInEditor;
    public static bool MasterOfTheUniverse;

    public static int DebugInfoMode = 0;
    public static int SoundDebugInfoMode = 0;
    public static bool ShowLightmaps;
    public static bool DebugPath = false;
    public static bool DebugNoParticles = false;
    public static bool DebugPause = false;
    public static int DebugQuickInfoMode = 0;

    /// <summary>
    /// Holds one controller kind per player, with index 0 for the first player and index 1 for the
    /// second.
    /// </summary>
    public static GameInput.PlayerControllerEnum[] PlayerController = new GameInput.PlayerControllerEnum[2];
    /// <summary>
    /// A negative number means no gamepad is assigned; SetDefaultControllers tests for &gt;= 0.
    /// </summary>
    public static int[] GamePadNumber = new int[] { -1, -1 };
    public static int MouseSensitivity = 50;

    // debug start
    public static string StartLevelName;
    public static Vector2 StartLevelPosition;
    public static bool UseDefaultFactors;
    public static bool ShowHeroColisoid;

    public static string SShotDir;
    public static int SShotNumber;

    /// <summary>
    /// Save writes save_number only when this is zero or greater.
    /// </summary>
    public static int SaveGameNumber = 0;

    /// <summary>
    /// Set by Load from the version line: true when the stored version differs from the running
    /// one.
    /// </summary>
    public static bool IsNewVersionInstalled;

    public static bool EncryptFiles = true;

    public static bool SkipExpiredObjects = true;
    public static bool ScreenShotModeEnabled;

    public static Color BgrColor = new Color(32, 32, 32);
    public static bool IsLightsOn = true;
    public static bool IsShadowsOn = true;

    public static bool ShowDebugPhysics = false;
    public static bool UseSteam = true;

    /// <summary>
    /// Set by Load alongside IsNewVersionInstalled, as its opposite.
    /// </summary>
    public static bool WasWelcomeScreenReaded;
    public static float FontScale = FONT_SCALE_BIG;

    public static HUDModeEnum HUDMode = HUDModeEnum.Both;
    public static int ScissorsMode = 1;

    /// <summary>
    /// Both mode makes this property and IsBigHUDVisible true together.
    /// </summary>
    public static bool IsMiniHUDVisible { get { return HUDMode == HUDModeEnum.MiniOnly || HUDMode == HUDModeEnum.Both; } }
    public static bool IsBigHUDVisible { get { return HUDMode == HUDModeEnum.BigOnly || HUDMode == HUDModeEnum.Both; } }

    /// <summary>
    /// Stored in seconds here, but kept in milliseconds in the file.
    /// </summary>
    public static float GamePadRepeatDelay = 0.4f;

    /// <summary>
    /// Stored as a factor here but saved as a percentage. For example, 0.75 is written as 75 and
    /// read back as 0.75.
    /// </summary>
    public static float HitEffectFactor = 1;

    public static void SetDefaultsAudioVideo()
    {

      // Defaults are given on a 0..100 scale and converted, just as Load does. Save converts them
      // back with GetNormalVolume.
      MusicVolume = SoundUtils.GetExponentialVolume(80);
      SoundVolume = SoundUtils.GetExponentialVolume(50);
      SoundPanningLevel = 2;
      LevelOfDetails = 3;
      QuakeMode = 2;
      MaxFPS = 200;
      VSync = false;
    }

    public static void SetDefaultsGame()
    {

      WarningTexts = true;
      HUDMode = HUDModeEnum.Both;
      ShowHeroColisoid = false;

    }

    /// <summary>
    /// Applies both grouped default sets, then resets display, input bindings and controllers.
    /// GamePadNumber is not touched here.
    /// </summary>
    public static void SetDefaults()
    {
      SetDefaultsAudioVideo();
      SetDefaultsGame();

      // -1 is the same value Load uses as the fallback for screen_width and screen_height.
      ScreenResolutionWidth = -1;
      ScreenResolutionHeight = -1;
      SkipExpiredObjects = true;


      UseDistortionShader = true;
      FullScreen = true;
      HwFullScreen = false;
      StartCameraZoom = 100;
      FontScale = FONT_SCALE_SMALL;
      GamePadDeadZoneMode = GamePadDeadZone.IndependentAxes;

      GameInput.SetDefaultKeyCodes();
      GameInput.SetDefaultGamePadButtonCodes();
      GameInput.SetDefaultMouseButtonCodes();

      PlayerController[0] = GameInput.PlayerControllerEnum.Gamepad;
      PlayerController[1] = GameInput.PlayerControllerEnum.Gamepad;
    }

    public static void SetDefaultControllers()
    {
      // The second lookup receives the first player's pad number, so its result depends on the
      // first lookup.
      Options.GamePadNumber[0] = GameInput.GetFirstConnectedGamePad();
      Options.GamePadNumber[1] = GameInput.GetFirstConnectedGamePad(Options.GamePadNumber[0]);
      // When no pad is found, the lookup result is negative and the player falls back to the
      // keyboard.
      if (Options.GamePadNumber[0] >= 0)
        Options.PlayerController[0] = GameInput.PlayerControllerEnum.Gamepad;
      else
        Options.PlayerController[0] = GameInput.PlayerControllerEnum.Keyboard;
      if (
        Options.GamePadNumber.Length > 1 &&
        Options.GamePadNumber[1] >= 0)
      {
        // The second player gets a gamepad only when its own pad number is zero or greater.
        Options.PlayerController[1] = GameInput.PlayerControllerEnum.Gamepad;
      }
      else
      {
        Options.PlayerController[1] = GameInput.PlayerControllerEnum.Keyboard;
      }
    }

    public static void Load(string fileName)
    {
      IniFile file = new IniFile();
      // If the file cannot be opened, every field keeps its current value.
      if (!file.OpenFromFile(fileName))
      {
        GameCore.Log("Using default option values.");
        return;
      }

      while (file.NextLine())
      {
        // Keys are tested in order and the first match wins. Unmatched keys still reach
        // GameInput.ParseIniFileLine at the end of the loop.
        if (file.KeyEquals("lang"))
          TextBundle.WantedLanguage = file.Value;
        else
        if (file.KeyEquals("full_screen"))
          Options.FullScreen = file.GetBoolValue(true);
        else
        if (file.KeyEquals("hw_full_screen"))
          Options.HwFullScreen = file.GetBoolValue();
        else
        if (file.KeyEquals("vsync"))
          Options.VSync = file.GetBoolValue();
        else
        if (file.KeyEquals("warning_texts"))
          Options.WarningTexts = file.GetBoolValue();
        else
        if (file.KeyEquals("hit_effect"))
          Options.HitEffectFactor = (float)file.GetIntValue() / 100;
        else
        if (file.KeyEquals("max_fps"))
        {
          Options.MaxFPS = file.GetIntValue();
        }
        else
        if (file.KeyEquals("lod"))
        {
          Options.LevelOfDetails = file.GetIntValue();
        }
        else
        if (file.KeyEquals("quake"))
        {
          Options.QuakeMode = file.GetIntValue();
        }
        else
        if (file.KeyEquals("hud_mode"))
        {
          // The value is clamped into 0..3 before the cast, so for example 7 becomes 3.
          Options.HUDMode = (HUDModeEnum)Utils.Clamp(file.GetIntValue(), 0, 3);
        }
        else
        if (file.KeyEquals("hero_colisoid"))
          Options.ShowHeroColisoid = file.GetBoolValue();
        else
        if (file.KeyEquals("font_scale"))
        {
          // An unparsable value falls back to the big font scale.
          Options.FontScale = file.GetFloatValue(FONT_SCALE_BIG);
        }
        else
        {
          int[] val;
          // Both controller and gamepad expect exactly two comma-separated integers, matching what
          // Save writes.
          if (file.KeyEquals("controller") && file.TryGetIntArray(2, out val))
          {
            for (int i = 0; i < val.Length; i++)
            {
              // Each value is cast straight to the controller enum, one per player.
              Options.PlayerController[i] = (GameInput.PlayerControllerEnum)val[i];
            }
            // Continue skips the GameInput.ParseIniFileLine call below for this line.
            continue;
          }
          else if (file.KeyEquals("gamepad") && file.TryGetIntArray(2, out val))
          {
            for (int i = 0; i < val.Length; i++)
            {
              Options.GamePadNumber[i] = val[i];
            }
            continue;
          }

          if (file.KeyEquals("mouse_sensitivity"))
          {
            Options.MouseSensitivity = file.GetIntValue();
          }
          else if (file.KeyEquals("gp_repeat_delay"))
          {
            // The file holds milliseconds. For example, 400 becomes 0.4 seconds.
            Options.GamePadRepeatDelay = (float)file.GetIntValue() / 1000;
          }
          else if (file.KeyEquals("sound_volume"))
          {
            // The value is clamped to 0..100 before the exponential conversion, and a value that
            // cannot be parsed counts as 100.
            Options.SoundVolume = SoundUtils.GetExponentialVolume(Utils.Clamp(file.GetFloatValue(100), 0, 100));
          }
          else
          if (file.KeyEquals("music_volume"))
          {
            Options.MusicVolume = SoundUtils.GetExponentialVolume(Utils.Clamp(file.GetFloatValue(100), 0, 100));
          }
          else
          if (file.KeyEquals("sound_panning"))
          {
            // Panning levels outside 0..2 are clamped, so for example 5 becomes 2.
            Options.SoundPanningLevel = Utils.Clamp(file.GetIntValue(), 0, 2);
          }
          else
          if (file.KeyEquals("version"))
          {
            // Any difference from the running version marks a new install and clears the
            // welcome-screen flag.
            if (!Utils.Equals(file.Value, GameCore.APP_VERSION))
            {
              Options.WasWelcomeScreenReaded = false;
              Options.IsNewVersionInstalled = true;
            }
            else
            {
              Options.WasWelcomeScreenReaded = true;
              Options.IsNewVersionInstalled = false;
            }
          }
          else
          if (file.KeyEquals("screen_width"))
          {
            // A missing or invalid value gives -1, the same as SetDefaults.
            Options.ScreenResolutionWidth = file.GetIntValue(-1);
          }
          else
            if (file.KeyEquals("screen_height"))
          {
            Options.ScreenResolutionHeight = file.GetIntValue(-1);
          }
          else
            if (file.KeyEquals("Start_camera_zoom"))
          {
            // The fallback of 100 matches the zoom set by SetDefaults.
            Options.StartCameraZoom = file.GetIntValue(100);
          }
          else if (file.KeyEquals("start_in_editor"))
          {
            Options.StartInEditor = file.GetIntValue();
          }
          else
          if (file.KeyEquals("steam"))
          {
            UseSteam = file.GetBoolValue();
          }
          else
          // debug start
          if (file.KeyEquals("start_level"))
          {
            Options.StartLevelName = file.Value;
          }
          else
          if (file.KeyEquals("start_pos"))
          {
            Options.StartLevelPosition = file.GetVector2();
          }
          else
          if (file.KeyEquals("save_number"))
          {
            Options.SaveGameNumber = file.GetIntValue();
          }
          else
          if (file.KeyEquals("sshot_dir"))
          {
            Options.SShotDir = file.Value;
          }
          else
          if (file.KeyEquals("sshot_number"))
          {
            Options.SShotNumber = file.GetIntValue();
          }
          else
          if (file.KeyEquals("encrypt_files"))
          {
            Options.EncryptFiles = file.GetBoolValue();
          }
          else
          if (file.KeyEquals("debug_info"))
          {
            Options.DebugInfoMode = file.GetIntValue();
          }
          else
          if (file.KeyEquals("console"))
          {
            // The line's value is queued as a console batch command rather than stored in a field.
            GameCore.Console.AddBatchCommand(file.Value);
          }
        }
        // Every line that was not skipped by continue reaches GameInput, including lines already
        // matched above. This is how the bindings written by GameInput.SaveToFile are read back.
        GameInput.ParseIniFileLine(file);
      }

      file.Close();
      GameCore.Log("Options loaded from '{0}'.", fileName);
    }

    /// <summary>
    /// Cycles Both, BigOnly, MiniOnly, then Both again. None moves to Both, and the cycle never
    /// returns to it.
    /// </summary>
    public static void ToggleHUDMode()
    {
      switch (HUDMode)
      {
        case HUDModeEnum.None:
          HUDMode = HUDModeEnum.Both;
          break;
        case HUDModeEnum.Both:
          HUDMode = HUDModeEnum.BigOnly;
          break;
        case HUDModeEnum.BigOnly:
          HUDMode = HUDModeEnum.MiniOnly;
          break;
        case HUDModeEnum.MiniOnly:
          HUDMode = HUDModeEnum.Both;
          break;
      }
    }

    public static void Save(string fileName)
    {
      using (var file = new System.IO.StreamWriter(fileName))
      {
        if (file == null)
        {
          GameCore.LogErr(string.Format("Unable save options to file '{0}'", fileName));
          return;
        }
        // Version comes first; Load compares it with the running version to detect a new install.
        file.WriteLine(string.Format("version = {0}", GameCore.APP_VERSION));
        file.WriteLine(string.Format("lang = {0}", TextBundle.Language));
        file.WriteLine();

        file.WriteLine("//--- Graphics ---");
        file.WriteLine(string.Format("screen_width = {0}", ScreenResolutionWidth));
        file.WriteLine(string.Format("screen_height = {0}", ScreenResolutionHeight));
        file.WriteLine(string.Format("full_screen = {0}", FullScreen ? 1 : 0));
        file.WriteLine(string.Format("hw_full_screen = {0}", HwFullScreen ? 1 : 0));
        file.WriteLine(string.Format("max_fps = {0}", MaxFPS));
        file.WriteLine(string.Format("lod = {0}", LevelOfDetails));
        file.WriteLine(string.Format("quake = {0}", QuakeMode));
        file.WriteLine(string.Format("vsync = {0}", VSync ? 1 : 0));
        file.WriteLine(string.Format("warning_texts = {0}", WarningTexts ? 1 : 0));
        // The cast truncates the percentage, so 0.756 is written as 75.
        file.WriteLine(string.Format("hit_effect = {0}", (int)(HitEffectFactor * 100)));
        file.WriteLine();

        file.WriteLine("//--- Sound ---");
        // Exponential volumes are converted back to the 0..100 scale that Load clamps and
        // reconverts.
        file.WriteLine(string.Format("sound_volume = {0}", SoundUtils.GetNormalVolume(SoundVolume)));
        file.WriteLine(string.Format("music_volume = {0}", SoundUtils.GetNormalVolume(MusicVolume)));
        file.WriteLine(string.Format("sound_panning = {0}", SoundPanningLevel));
        file.WriteLine();

        // GameInput writes its own lines here, and Load passes them back to
        // GameInput.ParseIniFileLine.
        GameInput.SaveToFile(file);
        file.WriteLine();

        file.WriteLine("//--- Controls ---");
        // Writes the pair as "a,b", the format TryGetIntArray(2, ...) reads in Load.
        file.Write("controller = ");
        for (var i = 0; i < 2; i++)
        {
          if (i > 0)
            file.Write(",");
          file.Write(string.Format("{0}", (int)PlayerController[i]));
        }
        file.WriteLine();
        file.Write("gamepad = ");
        for (var i = 0; i < 2; i++)
        {
          if (i > 0)
            file.Write(",");
          file.Write(string.Format("{0}", GamePadNumber[i]));
        }
        file.WriteLine();
        file.WriteLine(string.Format("mouse_sensitivity = {0}", MouseSensitivity));
        // Seconds are converted to milliseconds, so 0.4 is written as 400.
        file.WriteLine(string.Format("gp_repeat_delay = {0}", (int)(GamePadRepeatDelay * 1000)));
        file.WriteLine();

        file.WriteLine("//--- Misc ---");
        file.WriteLine(string.Format("hud_mode = {0}", (int)HUDMode));
        file.WriteLine(string.Format("font_scale = {0}", Utils.FormatFloat2(FontScale)));

        file.WriteLine(string.Format("hero_colisoid = {0}", ShowHeroColisoid ? 1 : 0));
        // A negative save number is left out, so Load keeps its current value.
        if (SaveGameNumber >= 0)
        {
          file.WriteLine(string.Format("save_number = {0}", SaveGameNumber));
        }

        file.WriteLine(string.Format("sshot_dir = {0}", SShotDir));
        file.WriteLine(string.Format("sshot_number = {0}", SShotNumber));

        file.Close();
      }
    }

  }
}
