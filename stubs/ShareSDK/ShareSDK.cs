// Plain stand-in for the ShareSDK sign-in and share service: no platform is reached. Authorize
// succeeds with a token it makes for that platform, ShareContent succeeds with the content, and
// each handler is called on the next frame.
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType
    {
        SinaWeibo = 1,
        WeChat = 22,
        QQ = 24
    }

    public enum ResponseState
    {
        Begin,
        Success,
        Fail,
        Cancel
    }

    public class ContentType
    {
        public const int Webpage = 4;
    }

    public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

    public class ShareContent
    {
        public Hashtable content = new Hashtable();

        public void SetText(string text) { content["text"] = text; }
        public void SetTitle(string title) { content["title"] = title; }
        public void SetTitleUrl(string titleUrl) { content["titleUrl"] = titleUrl; }
        public void SetSite(string site) { content["site"] = site; }
        public void SetSiteUrl(string siteUrl) { content["siteUrl"] = siteUrl; }
        public void SetUrl(string url) { content["url"] = url; }
        public void SetComment(string comment) { content["comment"] = comment; }
        public void SetObjectID(string objectId) { content["objectID"] = objectId; }
        public void SetImageUrl(string imageUrl) { content["imageUrl"] = imageUrl; }
        public void SetShareType(int shareType) { content["type"] = shareType; }
    }

    public class ShareSDK : MonoBehaviour
    {
        public EventHandler authHandler;
        /// <summary>
        /// No method in this stub calls this handler. The real SDK calls it after GetUserInfo,
        /// which this stub lacks.
        /// </summary>
        public EventHandler showUserHandler;
        public EventHandler shareHandler;

        /// <summary>
        /// Every share made, in order, so the host and tests can see what went out.
        /// </summary>
        public List<KeyValuePair<PlatformType, Hashtable>> shared = new List<KeyValuePair<PlatformType, Hashtable>>();

        private int reqID;
        private Dictionary<PlatformType, Hashtable> authInfos = new Dictionary<PlatformType, Hashtable>();

        public int Authorize(PlatformType type)
        {
            var name = type.ToString().ToLower();
            var info = new Hashtable { { "token", name + "-token" }, { "userID", name + "-user" } };
            authInfos[type] = info;
            return NextFrame(() => authHandler, type, info);
        }

        public Hashtable GetAuthInfo(PlatformType type)
        {
            Hashtable info;
            return authInfos.TryGetValue(type, out info) ? info : new Hashtable();
        }

        public int ShareContent(PlatformType type, ShareContent content)
        {
            Debug.Log("ShareSDK share to " + type + ": " + MiniJSON.jsonEncode(content.content));
            shared.Add(new KeyValuePair<PlatformType, Hashtable>(type, content.content));
            return NextFrame(() => shareHandler, type, content.content);
        }

        private int NextFrame(System.Func<EventHandler> handler, PlatformType type, Hashtable data)
        {
            int id = ++reqID;
            var context = SynchronizationContext.Current ?? EngineLoop.Context;
            context.Post(state =>
            {
                if (handler() != null)
                {
                    // The state is always Success, so a caller's Fail and Cancel branches never
                    // run here. The real SDK passes on the platform's actual result.
                    handler()(id, ResponseState.Success, type, data);
                }
            }, null);
            return id;
        }
    }

    public class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            return JsonConvert.SerializeObject(json);
        }
    }
}
