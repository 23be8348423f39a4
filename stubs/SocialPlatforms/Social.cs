// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser: the platform sign-in
// (Google Play here). It answers from SignedInUserName, which the host or a test sets.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>The account the platform signs in; null makes sign-in fail.</summary>
        public static string SignedInUserName;

        public static ILocalUser localUser { get; } = new LocalUser();

        class LocalUser : ILocalUser
        {
            public string userName { get; private set; } = string.Empty;

            public void Authenticate(Action<bool> callback)
            {
                bool success = SignedInUserName != null;
                if (success)
                    userName = SignedInUserName;
                callback(success);
            }
        }
    }
}
