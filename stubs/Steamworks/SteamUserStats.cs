// Stand-in for the Steam client (Steamworks.NET): the user's stats, achievements and leaderboards,
// kept in memory for the run. As with Steam, stats and achievements are readable and writable only
// once RequestCurrentStats has delivered its UserStatsReceived_t; any stat or achievement name is
// known and starts at 0 / not achieved. Boards rank higher scores first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private sealed class Row
        {
            public CSteamID User;
            public int Score;
            public int[] Details;
        }

        private sealed class DownloadedEntry
        {
            public LeaderboardEntry_t Entry;
            public int[] Details;
        }

        private const int DetailsMax = 64;

        private static readonly Dictionary<string, int> _intStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> _floatStats = new Dictionary<string, float>();
        private static readonly HashSet<string> _achieved = new HashSet<string>();
        private static readonly List<string> _unlockedSinceStore = new List<string>();
        private static bool _statsReceived;

        // Board handle n is _boards[n - 1]; each board's rows are kept best first, and among equal
        // scores the earlier upload first.
        private static readonly List<string> _boardNames = new List<string>();
        private static readonly List<List<Row>> _boards = new List<List<Row>>();
        private static readonly Dictionary<ulong, List<DownloadedEntry>> _downloads = new Dictionary<ulong, List<DownloadedEntry>>();
        private static ulong _lastDownload;

        private static ulong GameId
        {
            get { return (uint)SteamAPI.AppId; }
        }

        public static bool RequestCurrentStats()
        {
            SteamAPI.Post(() =>
            {
                _statsReceived = true;
                Callback<UserStatsReceived_t>.Deliver(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!_statsReceived)
            {
                return false;
            }
            _intStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0;
            if (!_statsReceived)
            {
                return false;
            }
            _floatStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!_statsReceived)
            {
                return false;
            }
            _intStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (!_statsReceived)
            {
                return false;
            }
            _floatStats[pchName] = fData;
            return true;
        }

        /// <summary>Posts UserStatsStored_t, then a UserAchievementStored_t for each achievement unlocked since the last store.</summary>
        public static bool StoreStats()
        {
            if (!_statsReceived)
            {
                return false;
            }
            SteamAPI.PostCallback(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            foreach (string name in _unlockedSinceStore)
            {
                SteamAPI.PostCallback(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
            }
            _unlockedSinceStore.Clear();
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = _statsReceived && _achieved.Contains(pchName);
            return _statsReceived;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!_statsReceived)
            {
                return false;
            }
            if (_achieved.Add(pchName))
            {
                _unlockedSinceStore.Add(pchName);
            }
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (!_statsReceived)
            {
                return false;
            }
            _achieved.Remove(pchName);
            _unlockedSinceStore.Remove(pchName);
            return true;
        }

        /// <summary>
        /// The stand-in has no achievement texts: "name" gives the achievement's API name, and any
        /// other key an empty string, as Steam gives for a key it does not have.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return pchKey == "name" ? pchName : "";
        }

        /// <summary>Clears the stats (and the achievements if asked), then stores them as Steam does.</summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            _intStats.Clear();
            _floatStats.Clear();
            if (bAchievementsToo)
            {
                _achieved.Clear();
                _unlockedSinceStore.Clear();
            }
            return StoreStats();
        }

        /// <summary>Every board the game asks for exists: a new name makes an empty board.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            int index = _boardNames.IndexOf(pchLeaderboardName);
            if (index < 0)
            {
                _boardNames.Add(pchLeaderboardName);
                _boards.Add(new List<Row>());
                index = _boards.Count - 1;
            }
            return SteamAPI.PostCallResult(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1), m_bLeaderboardFound = 1 });
        }

        /// <summary>
        /// Writes the user's score and its first cScoreDetailsCount details. KeepBest writes only a
        /// better score than the one kept; ForceUpdate always writes. An unknown board gives no call.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            List<Row> board = GetBoard(hSteamLeaderboard);
            if (board == null)
            {
                return new SteamAPICall_t();
            }
            CSteamID user = SteamUser.GetSteamID();
            Row old = board.FirstOrDefault(r => r.User == user);
            int rankPrevious = board.IndexOf(old) + 1;
            bool write = old == null || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || nScore > old.Score;
            if (write)
            {
                board.Remove(old);
                Row row = new Row { User = user, Score = nScore, Details = pScoreDetails.Take(Math.Min(cScoreDetailsCount, DetailsMax)).ToArray() };
                int at = board.FindIndex(r => r.Score < nScore);
                board.Insert(at < 0 ? board.Count : at, row);
            }
            int rankNew = board.FindIndex(r => r.User == user) + 1;
            return SteamAPI.PostCallResult(new LeaderboardScoreUploaded_t
            {
                m_bSuccess = 1,
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_nScore = nScore,
                m_bScoreChanged = (byte)(write ? 1 : 0),
                m_nGlobalRankNew = rankNew,
                m_nGlobalRankPrevious = rankPrevious,
            });
        }

        /// <summary>The entries ranked nRangeStart to nRangeEnd (ranks count from 1). An unknown board gives no call.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            List<Row> board = GetBoard(hSteamLeaderboard);
            if (board == null)
            {
                return new SteamAPICall_t();
            }
            int first = Math.Max(nRangeStart, 1);
            List<int> ranks = Enumerable.Range(first, Math.Max(0, Math.Min(nRangeEnd, board.Count) - first + 1)).ToList();
            return PostDownload(hSteamLeaderboard, board, ranks);
        }

        /// <summary>The entries of the given users who have one, best first. An unknown board gives no call.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            List<Row> board = GetBoard(hSteamLeaderboard);
            if (board == null)
            {
                return new SteamAPICall_t();
            }
            List<CSteamID> users = prgUsers.Take(cUsers).ToList();
            List<int> ranks = Enumerable.Range(1, board.Count).Where(rank => users.Contains(board[rank - 1].User)).ToList();
            return PostDownload(hSteamLeaderboard, board, ranks);
        }

        /// <summary>Reads entry index of a download, copying up to cDetailsMax of its details into pDetails.</summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = new LeaderboardEntry_t();
            List<DownloadedEntry> entries;
            if (!_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Count)
            {
                return false;
            }
            pLeaderboardEntry = entries[index].Entry;
            if (pDetails != null)
            {
                int[] details = entries[index].Details;
                Array.Copy(details, pDetails, Math.Min(details.Length, cDetailsMax));
            }
            return true;
        }

        private static List<Row> GetBoard(SteamLeaderboard_t hSteamLeaderboard)
        {
            ulong handle = hSteamLeaderboard.m_SteamLeaderboard;
            return handle >= 1 && handle <= (ulong)_boards.Count ? _boards[(int)handle - 1] : null;
        }

        /// <summary>Keeps the board's rows of the given ranks as they are now, under a new download handle.</summary>
        private static SteamAPICall_t PostDownload(SteamLeaderboard_t hSteamLeaderboard, List<Row> board, List<int> ranks)
        {
            List<DownloadedEntry> entries = new List<DownloadedEntry>();
            foreach (int rank in ranks)
            {
                Row row = board[rank - 1];
                entries.Add(new DownloadedEntry
                {
                    Entry = new LeaderboardEntry_t { m_steamIDUser = row.User, m_nGlobalRank = rank, m_nScore = row.Score, m_cDetails = row.Details.Length },
                    Details = row.Details,
                });
            }
            _downloads[++_lastDownload] = entries;
            return SteamAPI.PostCallResult(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(_lastDownload),
                m_cEntryCount = entries.Count,
            });
        }
    }
}
