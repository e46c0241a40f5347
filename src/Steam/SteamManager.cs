/*
 * Connects the game to Steam through Steamworks.NET and handles its user stats, achievements and
 * leaderboards. Init must run first: it starts the Steam API, registers callback and call-result
 * handlers, and starts the lookups for the five leaderboard handles. Update must then run every
 * frame, because it requests stats, flushes pending stat writes and calls SteamAPI.RunCallbacks,
 * which is where every handler here runs. Stat and achievement setters only mark _storeStats, so
 * the store happens in the next Update. Downloaded leaderboard rows go into lists owned by the
 * menu screens, and those screens are told when a download finishes.
 */
using SyreVel.JnG;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SyreVel.Steam
{
	public class SteamManager
	{
		/// <summary>
		/// These are filled only when SteamAPI.Init succeeds. Before that they keep their default
		/// values, and DownloadTopScoreLeaderboard and DownloadTetrixLeaderboard pass UserId to
		/// Steam as it stands.
		/// </summary>
		public CSteamID UserId;
		public string UserName;
		/// <summary>
		/// This is false until Init succeeds, and false again after Destroy. Almost every public
		/// method checks it before calling Steam.
		/// </summary>
		public bool IsInitialized;
		/// <summary>
		/// This becomes true only when a stats callback for this app reports k_EResultOK. It is
		/// only shown in Dump.
		/// </summary>
		public bool IsStatsStateValid;
		public bool IsSteamOverlayActive { get; private set; }

		/// <summary>
		/// Init passes this to RestartAppIfNecessary. The stats callbacks compare it with the game
		/// ID they carry, to skip callbacks that belong to other apps.
		/// </summary>
		public AppId_t STEAM_APP_ID = (AppId_t)830820;

		/// <summary>
		/// These point at objects the leaderboard screen passed to DownloadTopScoreLeaderboard. The
		/// download callbacks fill them in place, so the caller reads the results from its own
		/// objects.
		/// </summary>
		private List<LeaderboardEntry> _topScoreEntryList;
		private LeaderboardEntry _topScoreMyEntry = null;

		//
		// CALLBACKS
		//
		private Callback<GameOverlayActivated_t> _callbackGameOverlayActivated;
		/// <summary>
		/// All the Callback and CallResult objects are kept in fields, so they stay referenced for
		/// as long as the manager exists and can still be dispatched by RunCallbacks.
		/// </summary>
		private Callback<UserStatsReceived_t> _callbackUserStatsRecived;
		private Callback<UserStatsStored_t> _callbackUserStatsStored;
		private Callback<UserAchievementStored_t> _callbackAchievementStored;

		/// <summary>
		/// Each handle stays at its default value, zero, until its FindLeaderboard result reports
		/// that the board was found. Dump treats zero as not found.
		/// </summary>
		public SteamLeaderboard_t LeaderboardTopScoreStandardP1;
		public SteamLeaderboard_t LeaderboardTopScoreStandardP2;
		public SteamLeaderboard_t LeaderboardTopScoreHardcoreP1;
		public SteamLeaderboard_t LeaderboardTopScoreHardcoreP2;
		public SteamLeaderboard_t LeaderboardTetrixScore;
		/// <summary>
		/// Both download callbacks for the top-score board overwrite this with the handle from the
		/// latest result.
		/// </summary>
		public SteamLeaderboardEntries_t LeaderboardTopScoreEntries;
		public SteamLeaderboardEntries_t LeaderboardTetrixScoreEntries;

		private CallResult<LeaderboardFindResult_t> _onLeaderboardTopScoreStandardP1FindResultCallResult;
		private CallResult<LeaderboardFindResult_t> _onLeaderboardTopScoreStandardP2FindResultCallResult;
		private CallResult<LeaderboardFindResult_t> _onLeaderboardTopScoreHardcoreP1FindResultCallResult;
		private CallResult<LeaderboardFindResult_t> _onLeaderboardTopScoreHardcoreP2FindResultCallResult;
		private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardTopScoreDownloadedCallResult;
		private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardTopScoreForMyUserDownloadedCallResult;
		private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardTetrixScoreDownloadedCallResult;
		private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardTetrixScoreForMyUserDownloadedCallResult;
		private CallResult<LeaderboardFindResult_t> _onLeaderboardTetrixScoreFindResultCallResult;

		private CallResult<LeaderboardScoreUploaded_t> _onLeaderboardTopScoreUploadedCallResult;
		private CallResult<LeaderboardScoreUploaded_t> _onLeaderboardTetrixScoreUploadedCallResult;

		/// <summary>
		/// Holding the delegate in a field keeps it alive while native Steam code still holds a
		/// pointer to it.
		/// </summary>
		private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;

		protected GameCore _gameCore;
		/// <summary>
		/// This is the pause state from just before the overlay opened, restored when the overlay
		/// closes.
		/// </summary>
		private bool _wasPaused;
		/// <summary>
		/// While this is true, Update doesn't ask for stats again. OnUserStatsStored clears it, so
		/// stats are fetched again after every store.
		/// </summary>
		private bool _wasStatsRequested;
		/// <summary>
		/// This is a pending flag for StoreStats. Several stat or achievement changes in one frame
		/// lead to a single store in the next Update.
		/// </summary>
		private bool _storeStats;

		public SteamManager(GameCore gameCore)
		{
			_gameCore = gameCore;
		}

		/// <summary>
		/// Steam setup, in this order: version check, restart through the client if needed, then
		/// SteamAPI.Init. After that come handler registration, reading the user identity, the
		/// leaderboard lookups and the check for an early-access reset.
		/// </summary>
		public void Init()
		{
			IsInitialized = false;
			// A failed binary check is only logged, and initialization goes on anyway.
			if (!DllCheck.Test()) GameCore.LogErr("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
			try
			{
				// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the Steam client, launches the game again through the Steam client and 
				// then returns true to signal that our game will be started by the client. If this happens, we just close.
				if (SteamAPI.RestartAppIfNecessary(STEAM_APP_ID))
				{
					GameCore.LogErr("Game will be restarted throw Steam. This instance shutting down...");
					// This asks the game to exit, and the return skips SteamAPI.Init, so
					// IsInitialized stays false in the instance that is closing.
					_gameCore.GameExit(-1);
					return;
				}
			}
			catch (System.DllNotFoundException ex)
			{ // We catch this exception here, as it will be the first occurrence of it.
				GameCore.LogErr("[Steamworks.NET] Could not load [lib]steam_api.dll.\nException:\n" + ex);
				// If the native library is missing, the method returns with IsInitialized false.
				// Every later Steam call is then skipped by its IsInitialized check.
				return;
			}
			if (SteamAPI.Init())
			{
				// The handlers are created before the FindLeaderboard calls below, so every call
				// result has a handler when RunCallbacks later delivers it.
				_callbackGameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
				_callbackUserStatsRecived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
				_callbackUserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
				_callbackAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
				_onLeaderboardTopScoreStandardP1FindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardTopScoreStandardP1FindResult);
				_onLeaderboardTopScoreStandardP2FindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardTopScoreStandardP2FindResult);
				_onLeaderboardTopScoreHardcoreP1FindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardTopScoreHardcoreP1FindResult);
				_onLeaderboardTopScoreHardcoreP2FindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardTopScoreHardcoreP2FindResult);
				_onLeaderboardTetrixScoreFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardTetrixScoreFindResult);
				_onLeaderboardTopScoreDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardTopScoresDownloaded);
				_onLeaderboardTopScoreForMyUserDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardTopScoresForMyUserDownloaded);
				_onLeaderboardTopScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardTopScoreUploaded);
				_onLeaderboardTetrixScoreDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardTetrixScoreDownloaded);
				_onLeaderboardTetrixScoreForMyUserDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardTetrixScoreForMyUserDownloaded);
				_onLeaderboardTetrixScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardTetrixScoreUploaded);

				_steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
				SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);

				UserName = SteamFriends.GetPersonaName();
				UserId = SteamUser.GetSteamID();

				// The five lookups run asynchronously. Their handles arrive in later RunCallbacks
				// calls, so uploads or downloads made before then use a zero handle.
				SteamAPICall_t handle = SteamUserStats.FindLeaderboard("JNG2_TOP_SCORE_STANDARD_P1");
				_onLeaderboardTopScoreStandardP1FindResultCallResult.Set(handle);
				handle = SteamUserStats.FindLeaderboard("JNG2_TOP_SCORE_STANDARD_P2");
				_onLeaderboardTopScoreStandardP2FindResultCallResult.Set(handle);
				handle = SteamUserStats.FindLeaderboard("JNG2_TOP_SCORE_HARDCORE_P1");
				_onLeaderboardTopScoreHardcoreP1FindResultCallResult.Set(handle);
				handle = SteamUserStats.FindLeaderboard("JNG2_TOP_SCORE_HARDCORE_P2");
				_onLeaderboardTopScoreHardcoreP2FindResultCallResult.Set(handle);
				handle = SteamUserStats.FindLeaderboard("JNG2_TETRIX_SCORE");
				_onLeaderboardTetrixScoreFindResultCallResult.Set(handle);

				GameCore.Log("Steam is initialized.");
				GameCore.Log("Steam name: {0} (Id: {1})", UserName, UserId);

				// This is set before CheckStatVersion because ResetAllStats does nothing unless
				// IsInitialized is true.
				IsInitialized = true;
				CheckStatVersion();
			}
			else
			{
				GameCore.Log("No Steam.");
				IsInitialized = false;
			}
		}

		// this is to reset stats and achs for early access users (early access version of game will migrate to full version)
		private void CheckStatVersion()
		{
			int earlyAccess;
			// After a reset, ResetAllStats writes 1 to STAT_EARLY_ACCESS, so this condition does
			// not hold on later starts. If GetStat fails, no reset happens.
			if (SteamUserStats.GetStat(SteamStatEnum.STAT_EARLY_ACCESS.ToString(), out earlyAccess) == true && earlyAccess < 1)
			{
				ResetAllStats(true);
				GameCore.Log("Steam achs and stats was reseted due to STAT_VERSION = {0}", earlyAccess);
			}

		}

		private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
		{
			// Every warning Steam sends through this hook is logged as an error, whatever its
			// severity.
			GameCore.LogErr(pchDebugText.ToString());
		}

		private void OnGameOverlayActivated(GameOverlayActivated_t callback)
		{
			// When the overlay opens, the game is paused. When it closes, the earlier state is
			// restored. A game the player had already paused stays paused, and one that was
			// running resumes.
			if (callback.m_bActive != 0)
			{
				_wasPaused = GameCore.IsPaused;
				_gameCore.Pause(true);
				IsSteamOverlayActive = true;
			}
			else
			{
				_gameCore.Pause(_wasPaused);
				IsSteamOverlayActive = false;
			}
		}

		private void OnUserStatsReceived(UserStatsReceived_t callback)
		{
			// The 64-bit game ID is cut to its low 32 bits to compare it with the app ID.
			if ((AppId_t)(uint)callback.m_nGameID == STEAM_APP_ID)
			{
				GameCore.Log("Received stats and achievements from Steam");
				if (callback.m_eResult == EResult.k_EResultOK)
				{
					IsStatsStateValid = true;
					int IsEarlyAccess = 0;
					// A stat above zero marks the user as an early-access buyer. If GetStat fails,
					// the 0 set above is kept and nothing is marked.
					SteamUserStats.GetStat(SteamStatEnum.STAT_EARLY_ACCESS.ToString(), out IsEarlyAccess);
					if (IsEarlyAccess > 0)
					{
						GameJnG.WasEarlyAccessBuy = true;
					}
					// load achievements
					TotalStats.ClearGameAchievements();
					foreach (GameAchievement ach in TotalStats.GameAchievementDictionary.Values)
					{
						// The Steam unlock state is written straight into the achievement's
						// IsAchieved field. Its name and description are filled only if this read
						// succeeds.
						if (SteamUserStats.GetAchievement(ach.IdStr, out ach.IsAchieved))
						{
							ach.Name = SteamUserStats.GetAchievementDisplayAttribute(ach.IdStr, "name");
							ach.Description = SteamUserStats.GetAchievementDisplayAttribute(ach.IdStr, "desc");
						}
						else
						{
							GameCore.Log("SteamUserStats.GetAchievement failed for Achievement {0}", ach.Id);
						}
					}
				}
				else
				{
					GameCore.LogErr("RequestStats failed: {0}", callback.m_eResult);
				}
			}
		}

		private void OnUserStatsStored(UserStatsStored_t callback)
		{
			if ((ulong)(uint)STEAM_APP_ID == callback.m_nGameID)
			{
				if (callback.m_eResult == EResult.k_EResultOK)
				{
					GameCore.Log("Steam stats stored.");
				}
				else
				{
					GameCore.LogErr("Steam stats storing failed, {0}", callback.m_eResult);
				}
			}
			// This runs for every stored callback, including other apps' and failed ones, and
			// makes Update request current stats again.
			_wasStatsRequested = false;
		}

		private void OnUserAchievementStored(UserAchievementStored_t callback)
		{
			if ((ulong)(uint)STEAM_APP_ID == callback.m_nGameID)
			{
				GameCore.Log("Steam achievement '{0}' stored.", callback.m_rgchAchievementName);
			}
		}

		/// <summary>
		/// This must run every frame. A stats request is made until one is accepted, a pending
		/// store is flushed, and then RunCallbacks runs every handler in this class on the calling
		/// thread.
		/// </summary>
		public void Update()
		{
			if (IsInitialized)
			{

				if (!_wasStatsRequested)
				{
					// The flag records only whether the request was accepted. A refused request is
					// tried again on the next frame.
					_wasStatsRequested = SteamUserStats.RequestCurrentStats();
				}

				if (_storeStats)
				{
					// The flag is cleared before the call, so a change made while the store is in
					// flight sets it again and is stored on a later frame.
					_storeStats = false;
					SteamUserStats.StoreStats();
				}

				SteamAPI.RunCallbacks();
			}
		}

		public void UnlockAchievement(GameAchievementEnum id)
		{
			GameAchievement achievement;
			// Achievements missing from the local table are only logged and never sent to Steam.
			if (TotalStats.GameAchievementDictionary.TryGetValue(id, out achievement))
			{
				if (achievement.IsAchieved == false)
				{
					// The local flag is set even when SetAchievement fails. A later call for the
					// same achievement then does nothing.
					achievement.IsAchieved = true;
					if (!SteamUserStats.SetAchievement(achievement.IdStr))
					{
						GameCore.LogErr("Unable to unlock Steam achievement '{0}'. SetAchievement failed.", achievement.IdStr);
					}
					_storeStats = true;
				}
			}
			else
			{
				GameCore.LogErr("Unable to unlock Steam achievement '{0}'. Does not exist.", id);
			}
		}

		public void LockAchievement(GameAchievementEnum id)
		{
			GameAchievement achievement;
			if (TotalStats.GameAchievementDictionary.TryGetValue(id, out achievement))
			{
				// This only acts when the local table shows the achievement as unlocked. The store
				// is deferred to Update in the same way as an unlock.
				if (achievement.IsAchieved == true)
				{
					achievement.IsAchieved = false;
					SteamUserStats.ClearAchievement(achievement.Id.ToString());
					_storeStats = true;
				}
			}
			else
			{
				GameCore.LogErr("Unable to clear Steam achievement '{0}'. Does not exist.", id);
			}
		}

		public void SetStat(SteamStatEnum statId, int value)
		{
			SetStat(statId.ToString(), value);
		}

		/// <summary>
		/// Stats here only grow. With 10 stored, a value of 7 is ignored and a value of 12 is
		/// written. If the stat can't be read, for example before stats have loaded, nothing is
		/// written.
		/// </summary>
		public void SetStat(string statId, int value)
		{
			if (IsInitialized)
			{
				int cur;
				if (SteamUserStats.GetStat(statId, out cur) && cur < value)
				{
					SteamUserStats.SetStat(statId, value);
					_storeStats = true;
				}
			}
		}

		public void SetStat(SteamStatEnum statId, float value)
		{
			SetStat(statId.ToString(), value);
		}

		/// <summary>
		/// This is the float version, with the same rule that a value is written only when it is
		/// higher than the stored one.
		/// </summary>
		public void SetStat(string statId, float value)
		{
			if (IsInitialized)
			{
				float cur;
				if (SteamUserStats.GetStat(statId, out cur) && cur < value)
				{
					SteamUserStats.SetStat(statId.ToString(), value);
					_storeStats = true;
				}
			}
		}

		/// <summary>
		/// This wipes the user's stats, and the achievements too if asked. It then writes the two
		/// marker stats and asks for fresh stats.
		/// </summary>
		public void ResetAllStats(bool bAchievementsToo)
		{
			if (IsInitialized)
			{
				if (SteamUserStats.ResetAllStats(bAchievementsToo))
				{
					if (bAchievementsToo)
					{
						GameCore.Log("All Steam stats and achs rested.");
					}
					else
					{
						GameCore.Log("All Steam stats rested. Achs stay unchanged.");
					}
				}
				else
				{
					GameCore.LogErr("Unable to reset Steam stats.");
				}
				// After a reset the stats read as 0, so the only-increase check in SetStat lets
				// these 1 values through. They are what stops CheckStatVersion from resetting
				// again.
				SetStat(SteamStatEnum.STAT_EARLY_ACCESS, 1);
				SetStat(SteamStatEnum.STAT_VERSION, 1);
				// The new values are loaded again through OnUserStatsReceived, which rebuilds the
				// local achievement table.
				SteamUserStats.RequestCurrentStats();
			}
		}

		/// <summary>
		/// The handle is passed by ref, so one helper can fill any of the four top-score handle
		/// fields. If the board is not found, the field keeps its earlier value.
		/// </summary>
		private void ProcessTopScoreLeaderBoard(ref SteamLeaderboard_t leaderBoard, LeaderboardFindResult_t callback)
		{
			GameCore.Log("[" + LeaderboardFindResult_t.k_iCallback + " - LeaderboardFindResult] - " + callback.m_hSteamLeaderboard + " -- " + callback.m_bLeaderboardFound);
			if (callback.m_bLeaderboardFound != 0)
			{
				leaderBoard = callback.m_hSteamLeaderboard;
			}

		}
		/// <summary>
		/// These four handlers differ only in which handle field they fill. The I/O failure flag is
		/// not checked here.
		/// </summary>
		private void OnLeaderboardTopScoreStandardP1FindResult(LeaderboardFindResult_t callback, bool bIOFailure)
		{
			ProcessTopScoreLeaderBoard(ref LeaderboardTopScoreStandardP1, callback);
		}
		private void OnLeaderboardTopScoreStandardP2FindResult(LeaderboardFindResult_t callback, bool bIOFailure)
		{
			ProcessTopScoreLeaderBoard(ref LeaderboardTopScoreStandardP2, callback);
		}

		private void OnLeaderboardTopScoreHardcoreP1FindResult(LeaderboardFindResult_t callback, bool bIOFailure)
		{
			ProcessTopScoreLeaderBoard(ref LeaderboardTopScoreHardcoreP1, callback);
		}
		private void OnLeaderboardTopScoreHardcoreP2FindResult(LeaderboardFindResult_t callback, bool bIOFailure)
		{
			ProcessTopScoreLeaderBoard(ref LeaderboardTopScoreHardcoreP2, callback);
		}

		private void OnLeaderboardTetrixScoreFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
		{
			GameCore.Log("[" + LeaderboardFindResult_t.k_iCallback + " - LeaderboardFindResult] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_bLeaderboardFound);
			if (pCallback.m_bLeaderboardFound != 0)
			{
				LeaderboardTetrixScore = pCallback.m_hSteamLeaderboard;
			}
		}

		/// <summary>
		/// The top-ten rows are added to the caller's list without clearing it first. Then the
		/// leaderboard screen is notified, even if reading the rows failed.
		/// </summary>
		private void OnLeaderboardTopScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			GameCore.Log("[" + LeaderboardScoresDownloaded_t.k_iCallback + " - LeaderboardScoreDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);
			LeaderboardTopScoreEntries = pCallback.m_hSteamLeaderboardEntries;

			try
			{
				if (_topScoreEntryList != null)
				{
					LeaderboardEntry_t pLeaderboardEntry;
					for (int entry = 0; entry < pCallback.m_cEntryCount; ++entry)
					{
						LeaderboardEntry le = new LeaderboardEntry();
						// Each row reads up to 64 detail ints into a new buffer. That is the size
						// of the array GetTopScoreLeaderboardDetail builds for upload, and
						// ParseDetails reads from it.
						le.DetailsArray = new int[64];
						SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, entry, out pLeaderboardEntry, le.DetailsArray, 64);

						le.UserName = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
						le.Score = pLeaderboardEntry.m_nScore;
						le.Rank = pLeaderboardEntry.m_nGlobalRank;
						// A row is marked as the user's own by comparing its Steam ID with the one
						// read in Init.
						le.IsMyUser = pLeaderboardEntry.m_steamIDUser == this.UserId;
						le.ParseDetails();
						_topScoreEntryList.Add(le);
					}
				}
			}
			catch (Exception e)
			{
				GameCore.LogErr("Steam GetDownloadedLeaderboardEntry failed. Ex: {0}", e);
			}

			GameJnG.MainMenu.ScreenLeaderboard.DoOnLeaderboardDownloaded();
		}

		private void OnLeaderboardTopScoresForMyUserDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			LeaderboardTopScoreEntries = pCallback.m_hSteamLeaderboardEntries;
			try
			{
				// The first row of the per-user download is written into the caller's entry
				// object. With no rows, the object is left as it was, but the screen is still
				// notified.
				if (_topScoreMyEntry != null && pCallback.m_cEntryCount > 0)
				{
					_topScoreMyEntry.DetailsArray = new int[64];
					LeaderboardEntry_t pLeaderboardEntry;
					SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out pLeaderboardEntry, _topScoreMyEntry.DetailsArray, 64);

					_topScoreMyEntry.UserName = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
					_topScoreMyEntry.Score = pLeaderboardEntry.m_nScore;
					_topScoreMyEntry.Rank = pLeaderboardEntry.m_nGlobalRank;
					_topScoreMyEntry.IsMyUser = pLeaderboardEntry.m_steamIDUser == this.UserId;
					_topScoreMyEntry.ParseDetails();
				}
			}
			catch (Exception e)
			{
				GameCore.LogErr("Steam GetDownloadedLeaderboardEntry failed. Ex: {0}", e);
			}
			GameJnG.MainMenu.ScreenLeaderboard.DoOnLeaderboardForMyUserDownloaded();
		}


		private void OnLeaderboardTetrixScoreDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			try
			{
				// Each download replaces the shop screen's Tetrix list with a new one, so old rows
				// are dropped.
				GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryList = new List<LeaderboardEntry>();
				LeaderboardEntry_t pLeaderboardEntry;
				for (int entry = 0; entry < pCallback.m_cEntryCount; ++entry)
				{
					LeaderboardEntry le = new LeaderboardEntry();
					// Only one detail int is read here, matching the single level value uploaded
					// by UploadTetrixLeaderboards.
					SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, entry, out pLeaderboardEntry, le.DetailsArray, 1);

					le.UserName = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
					le.Score = pLeaderboardEntry.m_nScore;
					le.Rank = pLeaderboardEntry.m_nGlobalRank;
					le.IsMyUser = pLeaderboardEntry.m_steamIDUser == this.UserId;
					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryList.Add(le);
				}
			}
			catch (Exception e)
			{
				GameCore.LogErr("Steam GetDownloadedLeaderboardEntry failed. Ex: {0}", e);
			}
		}

		private void OnLeaderboardTetrixScoreForMyUserDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			try
			{
				// When the user has no Tetrix row, the previous LeaderBoardEntryMyUser is kept.
				if (pCallback.m_cEntryCount > 0)
				{
					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser = new LeaderboardEntry();
					LeaderboardEntry_t pLeaderboardEntry;
					SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out pLeaderboardEntry, GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser.DetailsArray, 1);

					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser.UserName = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser.Score = pLeaderboardEntry.m_nScore;
					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser.Rank = pLeaderboardEntry.m_nGlobalRank;
					GameJnG.ShopMenu.Atarix.ContentTetrix.LeaderBoardEntryMyUser.IsMyUser = pLeaderboardEntry.m_steamIDUser == this.UserId;
				}
			}
			catch (Exception e)
			{
				GameCore.LogErr("Steam GetDownloadedLeaderboardEntry failed. Ex: {0}", e);
			}
		}


		/// <summary>
		/// Upload results are only logged. Nothing checks m_bSuccess or the I/O failure flag.
		/// </summary>
		private void OnLeaderboardTopScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
		{
			GameCore.Log("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
		}

		private void OnLeaderboardTetrixScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
		{
			GameCore.Log("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardTetrixScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
		}

		/// <summary>
		/// This adds two ints for a ship part slot: the NumId of the choice item that lists the
		/// equipped part ID, then that ID's position in the item's IdList. If no item lists the ID,
		/// it adds 0, 0. If the slot has no choice definition, it adds nothing.
		/// </summary>
		private void StoreShipChoiceIndex(List<int> valueList, Hero hero, string partMapId)
		{
			// The indexer throws if the hero's part map has no entry for this slot. Callers reach
			// this only inside the upload try block.
			string partId = hero.MyShip.PartMap.MapIds[partMapId];
			HeroPartChoice chById = GameJnG.GetHeroPartChoiceById(partMapId);
			if (chById != null)
			{
				bool found = false;
				foreach (HeroPartChoiceItem item in chById.ItemList)
				{
					for (int i = 0; i < item.IdList.Count; i++)
					{
						if (Utils.Equals(item.IdList[i], partId))
						{
							valueList.Add(item.NumId);
							valueList.Add(i);
							found = true;
							break;
						}
						else if (found) { break; }
					}
				}
				if (!found)
				{
					valueList.Add(0);
					valueList.Add(0);
				}
			}
		}
		/// <summary>
		/// Each hero adds 15 ints when all six slots have choice definitions: face, camouflage, six
		/// slot pairs, and the wing offset.
		/// </summary>
		private void StoreHeroLeaderBoardDetail(List<int> valueList, Hero hero)
		{
			valueList.Add(hero.FaceNumber);
			valueList.Add(hero.GetCamouflageIndex());
			StoreShipChoiceIndex(valueList, hero, "body");
			StoreShipChoiceIndex(valueList, hero, "body/nose");
			StoreShipChoiceIndex(valueList, hero, "body/side_front");
			StoreShipChoiceIndex(valueList, hero, "body/side_front/wing");
			StoreShipChoiceIndex(valueList, hero, "body/rudder");
			StoreShipChoiceIndex(valueList, hero, "body/jet");
			float wingXValue;
			// The offset is rounded to two decimals and scaled to a whole percent, so 0.3456 is
			// stored as 35. A missing offset is stored as 30.
			if (hero.MyShip.PartMap.PartOffsetXPercentages.TryGetValue("side_front", out wingXValue))
				valueList.Add((int)Math.Round(Math.Round(wingXValue, 2) * 100));
			else
				valueList.Add(30);
		}
		/// <summary>
		/// This adds 16 ints. Int i packs the UTF-16 char at position i of each name, name1 in the
		/// first two bytes and name2 in the last two, and missing chars count as zero. On a
		/// little-endian machine, "A" and "B" become bytes 41 00 42 00, which is 0x00420041, or
		/// 4325441. Characters past the 16th are dropped.
		/// </summary>
		private void StoreHeroNames(string name1, string name2, List<int> valueList)
		{
			byte[] byteArr1, byteArr2;
			for (int i = 0; i < 16; i++)
			{
				if (name1.Length > i)
					byteArr1 = BitConverter.GetBytes(name1[i]);
				else
					byteArr1 = new byte[2];
				if (name2.Length > i)
					byteArr2 = BitConverter.GetBytes(name2[i]);
				else
					byteArr2 = new byte[2];

				var allBytes = byteArr1.Concat(byteArr2).ToArray();
				valueList.Add(BitConverter.ToInt32(allBytes, 0));
			}
			return;
		}

		/// <summary>
		/// This builds the detail array: 3 header ints, hero data, -1 padding up to index 48, then
		/// 16 name ints. One player gives 3 + 15 = 18 ints, padded to 48, for 64 in total. Two
		/// players give 33 before padding.
		/// </summary>
		private int[] GetTopScoreLeaderboardDetail()
		{
			List<int> valueList = new List<int>();
			valueList.Add(GameJnG.PlayerCount);
			valueList.Add(GameJnG.Difficulty);
			valueList.Add(GameJnG.StageNumber);

			StoreHeroLeaderBoardDetail(valueList, GameJnG.HeroList[0]);
			if (GameJnG.PlayerCount > 1)
				StoreHeroLeaderBoardDetail(valueList, GameJnG.HeroList[1]);

			// The padding puts the names at a fixed position, index 48, whether there are one or
			// two heroes. It adds nothing if the list already has 48 or more entries.
			for (int i = valueList.Count; i < 48; i++)
			{
				valueList.Add(-1);
			}
			StoreHeroNames(GameJnG.HeroList[0].PlayerName, GameJnG.PlayerCount > 1 ? GameJnG.HeroList[1].PlayerName : "", valueList);
			return valueList.ToArray();
		}

		/// <summary>
		/// Four boards are split by mode and by one player versus more. A player count of 0 or 1
		/// maps to P1. Any other mode, such as Tetrix, is logged and gets a default zero handle.
		/// </summary>
		private SteamLeaderboard_t GetTopScoreLeaderboard(GameModeEnum gameMode, int playerCount)
		{
			if (gameMode == GameModeEnum.Standard)
			{
				if (playerCount < 2)
					return LeaderboardTopScoreStandardP1;
				else
					return LeaderboardTopScoreStandardP2;
			}
			else if (gameMode == GameModeEnum.HardCore)
			{
				if (playerCount < 2)
					return LeaderboardTopScoreHardcoreP1;
				else
					return LeaderboardTopScoreHardcoreP2;
			}
			else
			{
				GameCore.LogErr("Wrong game mode ({0}) for top score leadeboard", gameMode);
				return new SteamLeaderboard_t();
			}
		}

		/// <summary>
		/// This pushes the totals through SetStat, which only raises values, and then uploads the
		/// top score. The store itself happens on the next Update.
		/// </summary>
		public void SetAndStoreAll()
		{
			SetStat(SteamStatEnum.STAT_DIFF, GameJnG.Difficulty);
			SetStat(SteamStatEnum.STAT_BONUS_COUNT, TotalStats.BonusTakenCount);
			SetStat(SteamStatEnum.STAT_CARGO_UNLOCK, TotalStats.CargoUnlockCount);
			SetStat(SteamStatEnum.STAT_DAMAGE_ABSORBED, TotalStats.HeroDamageAbsorbed);
			SetStat(SteamStatEnum.STAT_DAMAGE_CAUSED, (float)TotalStats.DamageCaused);
			SetStat(SteamStatEnum.STAT_FIRED_SHOTS, TotalStats.FiredShots);
			SetStat(SteamStatEnum.STAT_KILL_BOSS, TotalStats.KillCountBoss);
			SetStat(SteamStatEnum.STAT_KILL_MAN, TotalStats.KillCountMan);
			SetStat(SteamStatEnum.STAT_KILL_ENEMY, TotalStats.KillCountGroundEnemy + TotalStats.KillCountAirEnemy);
			SetStat(SteamStatEnum.STAT_LEVEL_WIN, TotalStats.LevelWinCount);
			SetStat(SteamStatEnum.STAT_SCORE, TotalStats.Score);
			UploadTopScoreLeaderboard();
		}


		/// <summary>
		/// Two asynchronous requests go to the board for the given mode and player count: the
		/// global range 0 to 10, and the user's own row. The passed objects are kept so the
		/// callbacks can fill them later.
		/// </summary>
		public void DownloadTopScoreLeaderboard(List<LeaderboardEntry> entryList, LeaderboardEntry topScoreMyEntry, GameModeEnum gameMode, int playerCount)
		{
			if (IsInitialized)
			{
				_topScoreEntryList = entryList;
				_topScoreMyEntry = topScoreMyEntry;
				// Whichever call result fires first fills its own target. The two results can
				// arrive in either order.
				SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(GetTopScoreLeaderboard(gameMode, playerCount), ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 10);
				_onLeaderboardTopScoreDownloadedCallResult.Set(handle);
				
				CSteamID[] users = new CSteamID[1];
				users[0] = UserId;
				handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(GetTopScoreLeaderboard(gameMode, playerCount), users, 1);
				_onLeaderboardTopScoreForMyUserDownloadedCallResult.Set(handle);
				
			}
		}


		public void UploadTopScoreLeaderboard()
		{
			// Uploads are skipped in Tetrix mode, for save game version 1 or lower, and when the
			// cheater flag is set.
			if (IsInitialized && GameJnG.GameMode != GameModeEnum.Tetrix && GameJnG.SaveGameVersion > 1 && GameJnG.IsCheater == false)
			{
				try
				{
					int[] leaderBoardDetail = GetTopScoreLeaderboardDetail();
					// ForceUpdate replaces the stored score even when the new one is lower, so the
					// board shows the latest run's score and details.
					SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(GetTopScoreLeaderboard(GameJnG.GameMode, GameJnG.PlayerCount), ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, Math.Min(TotalStats.Score, Int32.MaxValue), leaderBoardDetail, leaderBoardDetail.Length);
					_onLeaderboardTopScoreUploadedCallResult.Set(handle);

				}
				catch (Exception e)
				{
					GameCore.LogErr("Steam UploadLeaderboardScore failed. Ex: {0}", e);
				}
			}
		}

		public void UploadTetrixLeaderboards(int score, int level)
		{
			if (IsInitialized && GameJnG.SaveGameVersion > 1 && GameJnG.IsCheater == false)
			{
				try
				{
					int[] leaderBoardDetail = { level };
					// KeepBest keeps the user's highest Tetrix score. The board handle is zero
					// until the Tetrix FindLeaderboard result has arrived.
					SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(LeaderboardTetrixScore, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, leaderBoardDetail, leaderBoardDetail.Length);
					_onLeaderboardTetrixScoreUploadedCallResult.Set(handle);

				}
				catch (Exception e)
				{
					GameCore.LogErr("Steam UploadLeaderboardScore failed. Ex: {0}", e);
				}
			}
		}

		/// <summary>
		/// This mirrors DownloadTopScoreLeaderboard for the single Tetrix board. The results go
		/// straight into the shop screen's fields, not into objects passed by the caller.
		/// </summary>
		public void DownloadTetrixLeaderboard()
		{
			if (IsInitialized)
			{
				SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(LeaderboardTetrixScore, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 10);
				_onLeaderboardTetrixScoreDownloadedCallResult.Set(handle);

				CSteamID[] users = new CSteamID[1];
				users[0] = UserId;
				handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(LeaderboardTetrixScore, users, 1);
				_onLeaderboardTetrixScoreForMyUserDownloadedCallResult.Set(handle);
			}
		}

		/// <summary>
		/// This logs Steam state, every stat and the leaderboard handles when initialized. The
		/// achievement table is logged in either case.
		/// </summary>
		public void Dump()
		{
			if (IsInitialized)
			{
				GameCore.Log("STEAM DUMP (AppId: {0}, User: {1}, Id :{2})", STEAM_APP_ID, UserName, UserId);
				GameCore.Log(" State: {0}, {1}", IsInitialized ? "OK" : "Disabled", IsStatsStateValid ? "Valid" : "Invalid");
				GameCore.Log(" Stats ({0}):", (int)SteamStatEnum.MAX_STAT);
				int iStat;
				// Assumes the stat enum values are contiguous from STAT_EARLY_ACCESS up to
				// MAX_STAT.
				for (SteamStatEnum ste = SteamStatEnum.STAT_EARLY_ACCESS; ste < SteamStatEnum.MAX_STAT; ++ste)
				{
					SteamUserStats.GetStat(ste.ToString(), out iStat);
					GameCore.Log("  - {0}: {1}", ste, iStat);
				}
				GameCore.Log(" Leader boards:");
				// Only the one-player standard board is checked as the top-score board here.
				GameCore.Log("  - Top score: {0}", LeaderboardTopScoreStandardP1.m_SteamLeaderboard != 0 ? "Founded" : "Not founded");
				GameCore.Log("  - Tetrix score: {0}", LeaderboardTetrixScore.m_SteamLeaderboard != 0 ? "Founded" : "Not founded");
			}
			else
			{
				GameCore.LogErr("Steam not initialized");
			}
			GameCore.Log(" Achievements ({0}):", TotalStats.GameAchievementDictionary.Count);
			foreach (GameAchievement ach in TotalStats.GameAchievementDictionary.Values)
			{
				GameCore.Log("  - ({0}) {1} ('{2}'): {3}", (int)ach.Id, ach.Id, ach.Name, ach.IsAchieved ? "Achieved" : "Not achieved");
			}
		}

		public void Destroy()
		{
			// SteamAPI.Shutdown runs at most once, because the flag is cleared after it. Later
			// calls do nothing.
			if (IsInitialized)
			{
				GameCore.Log("Steam shutting down.");
				SteamAPI.Shutdown();
				IsInitialized = false;
			}
		}

		/// <summary>
		/// When Steam is running, the first URL opens in the overlay, which also pauses the game
		/// through OnGameOverlayActivated. Otherwise the second URL is passed to Process.Start.
		/// </summary>
		public void ShowWebPage(string urlSteam, string urlWeb)
		{
			if (IsInitialized)
			{
				SteamFriends.ActivateGameOverlayToWebPage(urlSteam, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
			}
			else
			{
				Process.Start(urlWeb);
			}
		}
	}
}
