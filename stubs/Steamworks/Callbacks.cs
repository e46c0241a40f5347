// Stand-in for the Steam client (Steamworks.NET): callbacks and call results. What the stand-in
// posts is delivered to them from SteamAPI.RunCallbacks, as the real client does.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>Receives every posted callback of type T.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> _registered = new List<Callback<T>>();
        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func)
        {
            _func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            _registered.Add(callback);
            return callback;
        }

        internal static void Deliver(T param)
        {
            foreach (Callback<T> callback in _registered.ToArray())
            {
                callback._func(param);
            }
        }
    }

    /// <summary>Receives the result of the one call it was last Set to.</summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly Dictionary<ulong, CallResult<T>> _waiting = new Dictionary<ulong, CallResult<T>>();
        private readonly APIDispatchDelegate _func;
        private ulong _call;

        private CallResult(APIDispatchDelegate func)
        {
            _func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>(func);
        }

        /// <summary>Waits for hAPICall instead of the call set before, whose result is then dropped.</summary>
        public void Set(SteamAPICall_t hAPICall)
        {
            _waiting.Remove(_call);
            _call = hAPICall.m_SteamAPICall;
            if (_call != 0)
            {
                _waiting[_call] = this;
            }
        }

        internal static void Deliver(SteamAPICall_t hAPICall, T param)
        {
            CallResult<T> callResult;
            if (_waiting.Remove(hAPICall.m_SteamAPICall, out callResult))
            {
                callResult._call = 0;
                callResult._func(param, false);
            }
        }
    }
}
