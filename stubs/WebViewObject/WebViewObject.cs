// Plain stand-in for the web view plug-in: no page is shown; it records and logs what it is asked
// to do, so the host can show the URL, margins and visibility.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public string url;
    public int left, top, right, bottom;
    public bool visible;

    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null,
        Action<string> ld = null, bool enableWKWebView = false)
    {
        Debug.Log("WebViewObject.Init transparent: " + transparent);
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
        Debug.Log(string.Format("WebViewObject.SetMargins {0} {1} {2} {3}", left, top, right, bottom));
    }

    public void SetVisibility(bool visible)
    {
        this.visible = visible;
        Debug.Log("WebViewObject.SetVisibility " + visible);
    }

    public void LoadURL(string url)
    {
        this.url = url;
        Debug.Log("WebViewObject.LoadURL " + url);
    }
}
