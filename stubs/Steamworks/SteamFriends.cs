// Stand-in for the Steam client (Steamworks.NET): the local user, named after the OS user, and
// friends' names. There is no overlay.
using System;

namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>The one user of the stand-in: an individual account in the public universe.</summary>
        public static CSteamID GetSteamID()
        {
            return new CSteamID(76561197960265729UL);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return Environment.UserName;
        }

        /// <summary>Only the local user is known; any other id gives an empty name.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return steamIDFriend == SteamUser.GetSteamID() ? GetPersonaName() : "";
        }

        /// <summary>There is no overlay, so nothing opens and no overlay callback is posted.</summary>
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode)
        {
        }
    }
}
