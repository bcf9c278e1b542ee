/*
 * Bridges ShareSDK third-party login and sharing to the game's user module. setShareSdk must run
 * first: it stores the SDK in ManagerCenter and registers the three result callbacks, and every
 * login and share call goes through ManagerCenter.shareSdk. A login call starts SDK authorization,
 * and the SDK later calls AuthResultHandler. On success the platform's token goes to the matching
 * UserModule login method; failures and cancels are only logged.
 */
using System;
using System.Collections;
using AssemblyCSharp;
using cn.sharesdk.unity3d;
using UnityEngine;

namespace Services
{
    public class LoginAndShareManager
    {
        /// <summary>
        /// OnShare matches against these strings; "qzone" matches none of its branches, so nothing
        /// is shared for it.
        /// </summary>
        public static readonly string PROVIDER_SINA_WEIBO = "weibo";
        public static readonly string PROVIDER_QQ = "qq";
        public static readonly string PROVIDER_WECHAT = "wechat";
        public static readonly string PROVIDER_QZONE = "qzone";

        private static LoginAndShareManager _sInstance;
        private cn.sharesdk.unity3d.ShareSDK shareSdk;
        private LoginAndShareManager()
        {
        }

        /// <summary>
        /// Lazily created shared instance; the SDK reference it holds comes only from setShareSdk.
        /// </summary>
        public static LoginAndShareManager Instance()
        {
            if (_sInstance == null)
            {
                _sInstance = new LoginAndShareManager();
            }

            return _sInstance;
        }

        public void setShareSdk(cn.sharesdk.unity3d.ShareSDK sdk)
        {
            UnityEngine.Debug.Log("setShareSdk!");
            shareSdk = sdk;
            ManagerCenter.shareSdk = sdk;
            shareSdk.authHandler = AuthResultHandler;
            shareSdk.showUserHandler = GetUserInfoResultHandle;
            shareSdk.shareHandler = ShareResultHandler;

        }
        private void AuthResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        Debug.Log("AuthResultHandler !");
        if (state == ResponseState.Success)
        {
            Debug.Log("authorize success !");

            // Auth details are read back from the SDK rather than from result; platforms other
            // than the three below are ignored.
            Hashtable authInfo = ManagerCenter.shareSdk.GetAuthInfo(type);
            if (type == PlatformType.SinaWeibo) {
                UserModule.Instance.WeiboLogin(authInfo["token"].ToString(), null);
            } else if (type == PlatformType.QQ) {
                UserModule.Instance.QQLogin(authInfo["token"].ToString(), null);
            } else if (type == PlatformType.WeChat) {
                // WeChat sends the token and userID joined by a slash, e.g. token abc and userID
                // 42 become abc/42.
                UserModule.Instance.Wechat(authInfo["token"].ToString()+"/"+authInfo["userID"].ToString(), null);
            }
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("fail! error code = " + result["error_code"] + "; error msg = " + result["error_msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
    }

    /// <summary>
    /// Only logs; the user info is not passed on anywhere.
    /// </summary>
    private void GetUserInfoResultHandle(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            Debug.Log("get user success !");
            Debug.Log(MiniJSON.jsonEncode(result));
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("fail! error code = " + result["error_code"] + "; error msg = " + result["error_msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
    }

    /// <summary>
    /// Success logs the SDK result as JSON; failures read the stack and msg keys rather than the
    /// error_code keys used by the other handlers.
    /// </summary>
    private void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            Debug.Log("get user success !");
            Debug.Log(MiniJSON.jsonEncode(result));
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
    }

    /// <summary>
    /// Each login entry point refuses to start authorization when UserModule already reports a
    /// login, and Logout refuses when it does not.
    /// </summary>
    public void WeiboLogin() {
        if (UserModule.Instance.IsLogin) {
            Debug.LogError("User has Logined");
            return;
        }
        
        ManagerCenter.shareSdk.Authorize(PlatformType.SinaWeibo);
    }
    public void QQLogin() {
        if (UserModule.Instance.IsLogin) {
            Debug.LogError("User has Logined");
            return;
        }
        ManagerCenter.shareSdk.Authorize(PlatformType.QQ);
    }

    public void WechatLogin() {
        if (UserModule.Instance.IsLogin) {
            Debug.LogError("User has Logined");
            return;
        }
        ManagerCenter.shareSdk.Authorize(PlatformType.WeChat);
    }

    public void Logout() {
        if (!UserModule.Instance.IsLogin) {
            Debug.LogError("User has Logouted");
            return;
        }
        UserModule.Instance.Logout();
    }

    /// <summary>
    /// Builds one webpage share with fixed text, title and links, then sends it to the platform
    /// whose provider string equals platformType. The comparison is exact and case-sensitive, and
    /// an unmatched string sends nothing.
    /// </summary>
    public void OnShare(string platformType) {
        Debug.Log("platformType is: " + platformType);
        ShareContent content = new ShareContent();
        content.SetText("太疯狂了！陀螺模式大逃杀，全球千万陀螺玩家一起旋转，你敢试试吗？");
        content.SetTitle("陀螺大作战");
        content.SetTitleUrl("https://www.taptap.com/app/YOUR_APP_ID");
        content.SetSite("陀螺大作战");
        content.SetSiteUrl("https://www.taptap.com/app/YOUR_APP_ID");
        content.SetUrl("https://www.taptap.com/app/YOUR_APP_ID");
        content.SetComment("太疯狂了！陀螺模式大逃杀，全球千万陀螺玩家一起旋转，你敢试试吗？");
        content.SetObjectID("陀螺大作战");
        content.SetImageUrl("http://privacy.example/spinz.png");
        content.SetShareType(ContentType.Webpage);

        if (PROVIDER_SINA_WEIBO.Equals(platformType))
        {
            ManagerCenter.shareSdk.ShareContent(PlatformType.SinaWeibo, content);
        }
        else if (PROVIDER_QQ.Equals(platformType))
        {
            ManagerCenter.shareSdk.ShareContent(PlatformType.QQ, content);
        }
        else if (PROVIDER_WECHAT.Equals(platformType))
        {
            ManagerCenter.shareSdk.ShareContent(PlatformType.WeChat, content);
        }
    }
    }
}
