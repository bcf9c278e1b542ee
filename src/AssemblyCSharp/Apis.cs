using System;
using System.Collections.Generic;
using AssemblyCSharp.Api;
using BestHTTP;
using fastJSON;

namespace AssemblyCSharp
{
    /// <summary>
    /// Backend calls: an HTTP GET to the config's apiServer whose JSON answer is parsed with
    /// fastJSON. The callback gets an exception when no answer came, the status is not 200 or the
    /// body gives no object, and the result otherwise.
    /// </summary>
    public class Apis
    {
        public static void GetUpgradeInfo(string channel, string platform, Action<Exception, UpgradeInfo> cb)
        {
            // EscapeDataString keeps spaces, '&' and '=' in a value from breaking the query; for
            // example "a b&c" becomes "a%20b%26c".
            Get("/upgrade?channel=" + Uri.EscapeDataString(channel) + "&platform=" + Uri.EscapeDataString(platform), cb);
        }

        public static void Login(string provider, string token, Action<Exception, User> cb)
        {
            Get("/login?provider=" + Uri.EscapeDataString(provider) + "&token=" + Uri.EscapeDataString(token), cb);
        }

        public static void GetUser(string key, Action<Exception, User> cb)
        {
            Get("/user?key=" + Uri.EscapeDataString(key), cb);
        }

        public static void GetItems(Action<Exception, List<Item>> cb)
        {
            Get("/items", cb);
        }

        private static void Get<T>(string path, Action<Exception, T> cb) where T : class
        {
            // The server address is read from GameConfig on every call, so the config is loaded on
            // the first request at the latest.
            var url = GameConfig.Instance.getApiServerAddress() + path;
            var request = new HTTPRequest(new Uri(url), (HTTPRequest req, HTTPResponse resp) =>
            {
                if (resp == null)
                {
                    cb(new Exception("No answer from " + url), null);
                    return;
                }
                if (resp.StatusCode != 200)
                {
                    cb(new Exception(resp.StatusCode + " " + resp.Message + " from " + url), null);
                    return;
                }
                T result;
                try
                {
                    // A parse exception is passed to the callback instead of escaping the response
                    // handler.
                    result = JSON.ToObject<T>(resp.DataAsText);
                }
                catch (Exception e)
                {
                    cb(e, null);
                    return;
                }
                if (result == null)
                {
                    cb(new Exception("Empty answer from " + url), null);
                    return;
                }
                cb(null, result);
            });
            request.Send();
        }
    }
}
