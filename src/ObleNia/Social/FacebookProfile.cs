/*
 * Wraps the Facebook Unity SDK for one user. LogIn asks for read permissions, and OnAuthHandler
 * turns the result into the cancel, error or auth callback given to the constructor, storing the
 * user id from the access token on success. FetchMeInformation sends a Graph API "/me" request for
 * the named fields, and OnFetchHandler merges the returned dictionary into a property map that
 * FirstName, Email, Location and the other getters read through GetProperty. LogOut ends the SDK
 * session and empties both the user id and the map.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.Social
{
    class FacebookProfile : IProfile
    {
        internal FacebookProfile(string appId, Action<IProfile> onAuth, Action<string> onAuthError, Action onAuthCancel, Action<IProfile> onFetch)
        {
            this.appId = appId;
            this.onAuth = onAuth;
            this.onAuthError = onAuthError;
            this.onAuthCancel = onAuthCancel;
            this.onFetch = onFetch;

            _properties = new Dictionary<string, object>(48);
        }

        #region IProfile impl

        public string UserId { get; private set; }

        public string FirstName
        {
            get { return GetProperty<string>("first_name"); }
        }

        public string LastName
        {
            get { return GetProperty<string>("last_name"); }
        }

        public string Email
        {
            get { return GetProperty<string>("email"); }
        }

        public string Gender
        {
            get { return GetProperty<string>("gender"); }
        }

        public string Locale
        {
            get { return GetProperty<string>("locale"); }
        }

        public int TimeZone
        {
            // Returns 0 when the key is absent or its value can't convert to int; a stored long
            // such as 3 converts to 3.
            get { return GetProperty<int>("timezone"); }
        }

        public string Location
        {
            get
            {
                // The location field holds a nested object, and its display text is read from that
                // object's own "name" key, so a missing location gives null rather than an error.
                var location = GetProperty<Dictionary<string, object>>("location");
                if (null == location) return null;

                return GetProperty<string>(location, "name");
            }
        }

        public T GetProperty<T>(string property)
        {
            return GetProperty<T>(_properties, property);
        }

        #endregion

		/// <summary>
		/// Converts the stored value with Convert.ChangeType, so a number of another type is
		/// converted to T. A missing key returns default(T) without a log, while a failed
		/// conversion is logged and also returns default(T).
		/// </summary>
		private static T GetProperty<T>(IDictionary<string, object> dictionary, string property)
        {
            object value;

            try
            {
                if (false == dictionary.TryGetValue(property, out value)) return default(T);

                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return default(T);
            }
        }

        internal void LogIn(string[] permissions)
        {
            FB.LogInWithReadPermissions(permissions, OnAuthHandler);
        }

        internal void LogIn()
        {
            LogIn(defaultPermissions);
        }

        internal void LogOut()
        {
            // Without an active SDK session nothing is cleared, so cached properties stay until
            // LogOut is called while logged in.
            if (!FB.IsLoggedIn) return;

            FB.LogOut();
            Clear();
        }

        internal void FetchMeInformation(params string[] fields)
        {
            // A null or empty field list is rejected before any request, and onFetch is not called
            // in that case.
            if (null == fields || 0 == fields.Length)
            {
                Debug.LogError("FacebookProfile: Empty fields for me request.");
                return;
            }

            // Fields are joined with commas into the template, e.g. ("id", "email") gives
            // "/me?fields=id,email".
            var query = string.Format(MeQueryTemplate, string.Join(",", fields));

            FB.API(query, HttpMethod.GET, OnFetchHandler);
        }

        private void Clear()
        {
            UserId = string.Empty;
            _properties.Clear();
        }

        #region Event Handlers

        private void OnAuthCallback(IProfile profile)
        {
            if (null != onAuth) onAuth(profile);

            Debug.LogFormat("FacebookProfile: User Id {0} logged.", UserId);
        }

        private void OnAuthErrorCallback(string errorMessage)
        {
            if (null != onAuthError) onAuthError(errorMessage);
        }

        private void OnAuthCancelCallback()
        {
            if (null != onAuthCancel) onAuthCancel();
        }

        private void OnAuthHandler(ILoginResult result)
        {
            if (result.Cancelled)
            {
                OnAuthCancelCallback();
                return;
            }

            // A missing token or a non-empty error both count as failure; the error text passed on
            // may be null or empty when only the token is missing.
            if (null == result.AccessToken || false == string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("FacebookProfile: Login access token is null. " + result.Error);
                OnAuthErrorCallback(result.Error);
                return;
            }

            // The id is stored before onAuth runs, so the callback can already read UserId.
            UserId = result.AccessToken.UserId;

            OnAuthCallback(this);
        }

        private void OnFetchCallback(IProfile profile)
        {
            if (null != onFetch)
                onFetch(profile);
        }

        private void OnFetchHandler(IGraphResult result)
        {
            // A cancelled or failed request reports null to onFetch instead of this profile,
            // leaving stored properties untouched.
            if (result.Cancelled)
            {
                OnFetchCallback(null);
                return;
            }

            var values = result.ResultDictionary;

            if (null == values)
            {
                Debug.LogError("FacebookProfile: Me request failed. " + result.Error);
                OnFetchCallback(null);
                return;
            }

            // Returned keys overwrite earlier values, and keys from earlier fetches that are
            // absent now are kept.
            foreach (var pair in values)
                _properties[pair.Key] = pair.Value;

            // UserId is replaced by the fetched "id"; a request that did not ask for id sets it to
            // null.
            UserId = GetProperty<string>("id");

            OnFetchCallback(this);
        }

        #endregion

        /// <summary>
        /// Read permissions used by the parameterless LogIn; the array is static and mutable, so a
        /// change affects every instance.
        /// </summary>
        internal static string[] defaultPermissions = new string[] { "public_profile", "user_friends", "user_location", "email" };

        private const string MeQueryTemplate = "/me?fields={0}";

        public readonly string appId;

        public readonly Action<IProfile> onAuth;

        public readonly Action onAuthCancel;

        public readonly Action<string> onAuthError;

        public readonly Action<IProfile> onFetch;

        private readonly Dictionary<string, object> _properties;
    }
}
