// Plain stand-in for BestHTTP's HTTP client, written from how the scripts call it: a GET through
// HttpClient whose callback is posted to the SynchronizationContext of the creating thread; the
// response is null when no HTTP answer came.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode;
        public string Message;
        public string DataAsText;
    }

    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private SynchronizationContext context;
        private OnRequestFinishedDelegate callback;

        public Uri Uri { get; private set; }

        public HTTPResponse Response { get; internal set; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            this.callback = callback;
            context = SynchronizationContext.Current ?? EngineLoop.Context;
        }

        public HTTPRequest Send()
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var answer = await client.GetAsync(Uri))
                    {
                        Response = new HTTPResponse
                        {
                            StatusCode = (int)answer.StatusCode,
                            Message = answer.ReasonPhrase,
                            DataAsText = await answer.Content.ReadAsStringAsync()
                        };
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("HTTP request failed: " + Uri + ": " + e.Message);
                }
                context.Post(state => callback(this, Response), null);
            });
            return this;
        }
    }
}
