/*
 * A panel holding a web view; UIManager keeps the panels shown in its web-view canvas.
 */
using UnityEngine;

namespace JALRERA.UI
{
    public class WebViewPanel : ContentChildren<WebViewPanel>
    {
        [SerializeField] UniWebView _webView;
    }
}
