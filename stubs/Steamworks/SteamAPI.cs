// Stand-in for the Steam client (Steamworks.NET): start-up, shut-down and the delivery of callbacks
// and call results. No Steam client runs here: Init always succeeds, and what the other calls post
// is delivered, in the order posted, by the next RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static List<Action> _pending = new List<Action>();
        private static ulong _lastCall;

        /// <summary>The app this process runs as: the id the game named in RestartAppIfNecessary.</summary>
        internal static AppId_t AppId { get; private set; }

        /// <summary>
        /// There is no client to relaunch the game through, so the game goes on as the app it names.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            AppId = unOwnAppID;
            return false;
        }

        public static bool Init()
        {
            return true;
        }

        public static void Shutdown()
        {
            _pending = new List<Action>();
        }

        /// <summary>Delivers what was posted before this call; what handlers post waits for the next one.</summary>
        public static void RunCallbacks()
        {
            List<Action> due = _pending;
            _pending = new List<Action>();
            foreach (Action deliver in due)
            {
                deliver();
            }
        }

        internal static void Post(Action deliver)
        {
            _pending.Add(deliver);
        }

        internal static void PostCallback<T>(T param) where T : struct
        {
            Post(() => Callback<T>.Deliver(param));
        }

        /// <summary>Starts a call whose result is already known and returns its handle.</summary>
        internal static SteamAPICall_t PostCallResult<T>(T param) where T : struct
        {
            SteamAPICall_t call = new SteamAPICall_t(++_lastCall);
            Post(() => CallResult<T>.Deliver(call, param));
            return call;
        }
    }

    public static class DllCheck
    {
        /// <summary>No native Steam library is loaded, so none can be of the wrong version.</summary>
        public static bool Test()
        {
            return true;
        }
    }

    public static class SteamClient
    {
        /// <summary>The stand-in has no warnings to report, so the hook is never called.</summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }
}
