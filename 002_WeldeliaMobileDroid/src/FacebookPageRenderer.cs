/*
 * Renders FacebookLoginPage on Android as a full-size WebView that loads the OAuth login dialog
 * built by FacebookClient.GetLoginUrl. FbWebClient checks each finished page URL. When a URL
 * parses as the OAuth callback, a success stores the access token in App.FacebookService.Token,
 * closes the page and runs the UsuarioLogado command; a failure shows a toast and closes the page.
 * FbWebChromeClient shows the load progress in the activity title. OnLayout sizes the WebView to
 * the renderer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile;
using Weldelia.Mobile.Droid;
using Weldelia.Mobile.Views.Pages;
using WebView = Android.Webkit.WebView;

namespace Weldelia.Mobile.Droid
{
    public class FacebookPageRenderer : PageRenderer
    {
        /// <summary>
        /// Set in the constructor and set again in OnElementChanged before use.
        /// </summary>
        private FacebookClient _fb;
        private string _url;
        private WebView webView;
        public FacebookPageRenderer()
        {
            _fb = new FacebookClient();
            _url = GetFacebookLoginUrl("YOUR_FACEBOOK_APP_ID", "user_about_me,publish_actions"); 
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // as yields null when the new element is not a FacebookLoginPage.
            var page = e.NewElement as FacebookLoginPage;

            Context context = this.Context;

            _fb = new FacebookClient();

            _url = GetFacebookLoginUrl("YOUR_FACEBOOK_APP_ID", "user_about_me,publish_actions");

            // The casts below need Forms.Context to be an Activity; any other context throws
            // InvalidCastException.
            webView = new WebView(Xamarin.Forms.Forms.Context);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = true;
            webView.VerticalScrollBarEnabled = true;
            webView.HorizontalScrollBarEnabled = true;

            webView.SetWebViewClient(new FbWebClient((Activity)Xamarin.Forms.Forms.Context,page));
            webView.SetWebChromeClient(new FbWebChromeClient((Activity)Xamarin.Forms.Forms.Context));

            // Added as a raw Android child, so OnLayout must size it.
            this.AddView(webView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            webView.LoadUrl(_url);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Exact specs equal the renderer's size. For example, l=0 and r=1080 give a width of
            // exactly 1080 px. The child is placed at (0,0) because l and t are in parent
            // coordinates.
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            webView.Measure(msw, msh);
            webView.Layout(0, 0, r - l, b - t);
        }

        /// <summary>
        /// response_type=token makes the access token come back in the fragment of the redirect
        /// URL, which FbWebClient then parses.
        /// </summary>
        private string GetFacebookLoginUrl(string appId, string extendedPermissions)
        {

            var parameters = new Dictionary<string, object>();
            parameters["client_id"] = appId;
            parameters["redirect_uri"] = "https://www.facebook.com/connect/login_success.html";
            parameters["response_type"] = "token";
            parameters["display"] = "touch";

            // add the 'scope' only if we have extendedPermissions.
            if (!string.IsNullOrEmpty(extendedPermissions))
            {
                // A comma-delimited list of permissions
                parameters["scope"] = extendedPermissions;
            }

            // AbsoluteUri gives the full escaped URL that is passed to LoadUrl.
            return _fb.GetLoginUrl(parameters).AbsoluteUri;
        }

        #region Classes e Interfaces

        private class FbWebClient : WebViewClient
        {
            private readonly Activity _parentActivity;
            private readonly Weldelia.Mobile.Views.Pages.FacebookLoginPage _formsPage;
            public FbWebClient(Activity parentActivity, FacebookLoginPage formsPage )
            {
                _parentActivity = parentActivity;
                _formsPage = formsPage;
            }

            /// <summary>
            /// Runs after every page load. TryParseOAuthCallbackUrl returns false for URLs that are
            /// not the callback, so those pages are ignored. new Uri throws if the URL cannot be
            /// parsed.
            /// </summary>
            public async override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                FacebookOAuthResult oauthResult;
                if (!new FacebookClient().TryParseOAuthCallbackUrl(new Uri(url), out oauthResult)) 
                    return;

                if (oauthResult.IsSuccess)
                {
                    var accessToken = oauthResult.AccessToken;
                    // The token is stored before the page closes, so UsuarioLogado runs with the
                    // token already set.
                    App.FacebookService.Token = accessToken;
                    await _formsPage.Fechar();

                    // The command runs only if CanExecute allows it.
                    if (App.FacebookService.UsuarioLogado.CanExecute(true))
                        App.FacebookService.UsuarioLogado.Execute(true);
                }
                else
                {
                    Toast.MakeText(_parentActivity, "Login não concluído", ToastLength.Long).Show();
                    await _formsPage.Fechar();
                }
            }

            void LoginSucceded(string accessToken)
            {
                var client = new FacebookClient(accessToken);
                var backData = new Intent();
                client.GetTaskAsync("me?fields=id").ContinueWith(t =>
                {
                    if (!t.IsFaulted)
                    {

                        if (t.Exception != null)
                        {
                            backData.PutExtra("AccessToken", accessToken);
                            backData.PutExtra("Exception", t.Exception.Message);
                        }
                        var id = (string)((IDictionary<string, object>)t.Result)["id"];
                        backData.PutExtra("AccessToken", accessToken);
                        backData.PutExtra("UserId", id);
           
                        
                    }

                });
            }
        }

        private class FbWebChromeClient : WebChromeClient
        {
            private readonly Activity _mParentActivity;

            public FbWebChromeClient(Activity parentActivity)
            {
                _mParentActivity = parentActivity;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                // Called repeatedly as loading advances, with newProgress from 0 to 100.
                _mParentActivity.Title = string.Format("Loading {0}%", newProgress);

                // Activity.SetProgress takes 0 to 10000, so the percentage is scaled; for example,
                // 45 becomes 4500.
                _mParentActivity.SetProgress(newProgress*100);
                // At 100 the loading text is replaced by "Completo".
                if (newProgress == 100)
                    _mParentActivity.Title = "Completo";
            }
        }

        #endregion
    }

}
