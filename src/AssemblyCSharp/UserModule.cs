/*
 * Keeps the one logged-in backend User in a lazily created instance. IsLogin and the getters read
 * that user, and while it is null they fall back to 0, null, or item 1. A login comes either from
 * Init, which uses the key stored under "UserKey", or from the three provider methods, which call
 * the backend, store the returned key and set the user. Both routes end in SetLogin. Logout clears
 * the user and the stored key. GetUser re-fetches the user, and UpdateUserInfo swaps it in and
 * compares the item lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp.Api;
using Services;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// The logged-in backend user. The user's key is stored, so Init logs the same user in again
    /// at the next start. Login and logout fire ModuleSignal.LoginStatusChanged; a change of the
    /// owned items fires ModuleSignal.MineItemsUpdate.
    /// </summary>
    public class UserModule
    {
        private const string USER_KEY = "UserKey";

        private static UserModule _instance;
        private User user;

        public static UserModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserModule();
                }
                return _instance;
            }
        }

        public bool IsLogin
        {
            get { return user != null; }
        }

        /// <summary>
        /// The skin the user plays with; item 1 when logged out.
        /// </summary>
        public int CurrentItemId
        {
            get { return user != null ? user.currentItemId : 1; }
        }

        public int ProgressExperence
        {
            get { return user != null ? user.experience : 0; }
        }

        public int RequireExperence
        {
            get { return user != null ? user.requireExperience : 0; }
        }

        public int GetLevel()
        {
            return user != null ? user.level : 0;
        }

        public string GetName()
        {
            return user != null ? user.name : null;
        }

        public string GetUserKey()
        {
            return user != null ? user.key : null;
        }

        public User GetUserInfo()
        {
            return user;
        }

        /// <summary>
        /// Restores the stored login, if any, from the backend.
        /// </summary>
        public void Init()
        {
            string key = PlayerPrefs.GetString(USER_KEY);
            // PlayerPrefs.GetString returns an empty string when no key is stored, so a first
            // start makes no backend call, and neither does a second Init once logged in.
            if (IsLogin || string.IsNullOrEmpty(key))
            {
                return;
            }
            // A failed restore leaves the stored key in place, so the next Init tries again.
            Apis.GetUser(key, (Exception err, User result) =>
            {
                if (err != null)
                {
                    Debug.Log("Stored login not restored: " + err.Message);
                    return;
                }
                // The key is already stored here, so a restore only sets the user and fires the
                // signal.
                SetLogin(result);
            });
        }

        public void QQLogin(string token, Action<Exception> cb)
        {
            Login(LoginAndShareManager.PROVIDER_QQ, token, cb);
        }

        public void WeiboLogin(string token, Action<Exception> cb)
        {
            Login(LoginAndShareManager.PROVIDER_SINA_WEIBO, token, cb);
        }

        public void Wechat(string token, Action<Exception> cb)
        {
            Login(LoginAndShareManager.PROVIDER_WECHAT, token, cb);
        }

        public void Logout()
        {
            user = null;
            PlayerPrefs.DeleteKey(USER_KEY);
            ModuleSignal.LoginStatusChanged.Dispatch(false);
        }

        /// <summary>
        /// Fetches the logged-in user again and keeps it.
        /// </summary>
        public void GetUser(Action<Exception> cb)
        {
            // While logged out, the callback gets an error at once and no request is sent.
            if (!IsLogin)
            {
                if (cb != null)
                {
                    cb(new Exception("Not logged in"));
                }
                return;
            }
            // The key is taken when the request is sent; the answer is kept only through
            // UpdateUserInfo, which ignores it if the user has logged out in the meantime.
            Apis.GetUser(user.key, (Exception err, User result) =>
            {
                if (err == null)
                {
                    UpdateUserInfo(result);
                }
                if (cb != null)
                {
                    cb(err);
                }
            });
        }

        /// <summary>
        /// Keeps newer data of the logged-in user; ignored while logged out.
        /// </summary>
        public void UpdateUserInfo(User newUser)
        {
            if (!IsLogin || newUser == null)
            {
                return;
            }
            // The item lists are compared in order, with null counting as empty. For example,
            // [1,2] against [2,1] counts as changed, while null against an empty list does not.
            bool itemsChanged = !Enumerable.SequenceEqual(user.items ?? new List<int>(), newUser.items ?? new List<int>());
            // The user is replaced even when the items are the same. The signal below fires only
            // after this line, so GetMineItems already sees the new list.
            user = newUser;
            if (itemsChanged)
            {
                ModuleSignal.MineItemsUpdate.Dispatch(ShopModule.Instance.GetMineItems());
            }
        }

        private void Login(string provider, string token, Action<Exception> cb)
        {
            Apis.Login(provider, token, (Exception err, User result) =>
            {
                if (err != null)
                {
                    Debug.Log("Login failed: " + err.Message);
                }
                else
                {
                    // The key is stored before the signal fires, so Init can restore this login at
                    // the next start.
                    PlayerPrefs.SetString(USER_KEY, result.key);
                    SetLogin(result);
                }
                // The callback runs on both success and failure; on success, the login signal has
                // already fired.
                if (cb != null)
                {
                    cb(err);
                }
            });
        }

        private void SetLogin(User result)
        {
            // Any current user is overwritten without a check, and the signal fires with true each
            // time.
            user = result;
            ModuleSignal.LoginStatusChanged.Dispatch(true);
        }
    }
}
