// Stand-in for the Google Play Games plugin: sign-in succeeds only as the local account named by GOOGLE_PLAY_LOCAL_ACCOUNT.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;

        private static PlayGamesPlatform s_Instance;
        private readonly PlayGamesLocalUser m_LocalUser = new PlayGamesLocalUser();

        public static PlayGamesPlatform Activate()
        {
            if (s_Instance == null) s_Instance = new PlayGamesPlatform();
            Social.Active = s_Instance;
            if (DebugLogEnabled) Debug.Log("PlayGamesPlatform activated");
            return s_Instance;
        }

        public ILocalUser localUser { get { return m_LocalUser; } }

        public void SignOut()
        {
            m_LocalUser.SignOut();
        }

        internal static void DebugLog(string text)
        {
            if (DebugLogEnabled) Debug.Log("PlayGamesPlatform: " + text);
        }
    }

    internal class PlayGamesLocalUser : ILocalUser
    {
        private bool m_Authenticated;
        private string m_Id = "0";
        private string m_UserName = "";

        public bool authenticated { get { return m_Authenticated; } }
        public string id { get { return m_Id; } }
        public string userName { get { return m_UserName; } }

        public void Authenticate(Action<bool> callback)
        {
            string account = Environment.GetEnvironmentVariable("GOOGLE_PLAY_LOCAL_ACCOUNT");
            if (string.IsNullOrEmpty(account))
            {
                SignOut();
                PlayGamesPlatform.DebugLog("sign-in failed: no local account");
            }
            else
            {
                m_Authenticated = true;
                m_Id = "local-" + account;
                m_UserName = account;
                PlayGamesPlatform.DebugLog("signed in as " + m_Id);
            }
            // The callback runs at once, before Authenticate returns, whereas the plugin signs in
            // through Google Play Games services and reports the result later.
            if (callback != null) callback(m_Authenticated);
        }

        internal void SignOut()
        {
            m_Authenticated = false;
            m_Id = "0";
            m_UserName = "";
            PlayGamesPlatform.DebugLog("signed out");
        }
    }
}
