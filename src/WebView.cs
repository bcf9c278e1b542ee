/*
 * Shows a web page in a native WebViewObject laid over this RectTransform's area of the canvas.
 * The web view is created on enable, with margins computed from this rect's position and size, and
 * destroyed on disable. As a result, each enable builds a fresh view and reloads the page.
 */
using UnityEngine;
using System;

public class WebView : MonoBehaviour
{
    RectTransform Rect;
    string Url = "http://notice.example/notice.php";

    WebViewObject webViewObject;
    public Canvas canvas;

    void Awake()
    {
        Rect = GetComponent<RectTransform>();
    }

    void initWeb()
    {
        webViewObject = gameObject.AddComponent<WebViewObject>();
        webViewObject.Init(
            cb: (msg) =>
            {
                Debug.Log(string.Format("CallFromJS[{0}]", msg));
            },
            transparent: false,
            ua: string.Empty,
            err: (msg) =>
            {
                Debug.Log(string.Format("CallOnError[{0}]", msg));
            },
            ld: (msg) =>
            {
                Debug.Log(string.Format("CallOnLoaded[{0}]", msg));
            },
            enableWKWebView: false);

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();

        // Margins convert canvas units to pixels using screen size over canvas size, and the
        // formulas treat anchoredPosition as this rect's top-left corner measured from the
        // canvas's top-left, with y negative downward. For example, a 960x540 canvas on a
        // 1920x1080 screen, with the rect at (100, -50) and size 600x400, gives margins 200, 100,
        // 520, 180.
        float rectRatioW = Screen.width / canvasRect.sizeDelta.x;
        float rectRatioH = Screen.height / canvasRect.sizeDelta.y;
        int left = (int)(Rect.anchoredPosition.x * rectRatioW);
        int top = (int)(-Rect.anchoredPosition.y * rectRatioH);
        int right = (int)((canvasRect.sizeDelta.x - Rect.anchoredPosition.x - Rect.sizeDelta.x) * rectRatioW);
        int bottom = (int)((canvasRect.sizeDelta.y + Rect.anchoredPosition.y - Rect.sizeDelta.y) * rectRatioH);
        webViewObject.SetMargins(left, top, right, bottom);

        webViewObject.SetVisibility(true);

        // Spaces are percent-encoded; no other characters are escaped.
        webViewObject.LoadURL(Url.Replace(" ", "%20"));
    }

    void OnEnable()
    {
        if (webViewObject == null)
        {
            initWeb();
        }

        webViewObject.LoadURL(Url.Replace(" ", "%20"));
    }

    void OnDisable()
    {
        if (webViewObject != null)
        {
            Destroy(webViewObject);
            // Nulling the field makes the next OnEnable build a new view instead of using the
            // destroyed component.
            webViewObject = null;
        }
    }
}
