/*
 * Posts to Facebook and reads the user profile through the Facebook client using an access token
 * held in Token. Logar only clears Token and Erro, so a token must be placed in Token before
 * ObterPerfil or Postar can do anything. Without one, both set a not-logged-in message and fail.
 * Each call clears Erro first; on failure it stores a message there and returns null or false, so
 * callers read Erro after a failed result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.App;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Models.Facebook;

namespace Weldelia.Mobile.Droid.Services
{
    public class FacebookService : IFacebookService
    {
        private Activity _activity;

        public FacebookService()
        {
            // Forms.Context must be an Activity when the service is created, or this cast throws.
            this._activity = (Activity)Forms.Context;
        }

        public string Token { get; set; }

        public string Erro { get; set; }

        /// <summary>
        /// Being logged in means only that a non-empty token is stored; nothing checks it against
        /// the server.
        /// </summary>
        public bool IsLogado => !string.IsNullOrEmpty(this.Token);

        public bool IsErro => !string.IsNullOrEmpty(this.Erro);

        public ICommand UsuarioLogado { get; set; }

        public void Logar()
        {
            this.Token = string.Empty;
            this.Erro = string.Empty;
        }

        public async System.Threading.Tasks.Task<FacebookUser> ObterPerfil()
        {
            this.Erro = string.Empty;
            if (this.IsLogado)
                try
                {
                    var user = new FacebookUser();
                    var fb = new Facebook.FacebookClient(this.Token);
                    // The "me" request returns the token owner's object, and only its id and name
                    // are copied. A missing key throws, and the catch turns that into Erro and
                    // null.
                    var t = fb.GetTaskAsync("me");
                    await t;
                    if (t.IsFaulted)
                    {
                        this.Erro = t.Exception.Message;
                        return null;
                    }
                    var result = (IDictionary<string, object>)t.Result;
                    user.UserID = (string)result["id"];
                    user.Nome = (string)result["name"];
                    return user;
                }
                catch (System.Exception ex)
                {
                    this.Erro = ex.Message;
                    return null;
                }
            this.Erro = "Você não esta logado";
            return null;
        }

        public async System.Threading.Tasks.Task<bool> Postar(FacebookPost post)
        {
            this.Erro = string.Empty;
            if (this.IsLogado)
            {
                try
                {
                    var fb = new Facebook.FacebookClient(this.Token);

                    var parametros = new Dictionary<string, object>();
                    parametros.Add("access_token", this.Token);
                    parametros.Add("app_id", "YOUR_FACEBOOK_APP_ID");
                    parametros.Add("message", post.Texto);
                    System.Threading.Tasks.Task<object> t;
                    // Photo posts go to me/photos with the image attached as media; link and plain
                    // text posts go to me/feed. A photo post with no image, or a link post with no
                    // link, fails before any request is made.
                    switch (post.Tipo)
                    {
                        case TipoPost.Foto:
                            var data = new Facebook.FacebookMediaObject { FileName = $"Result", ContentType = "image/jpeg" };
                            if (post.Imagem == null)
                            {
                                this.Erro = "Não foi carregada nenhuma imagem";
                                return false;
                            }
                            data.SetValue(post.Imagem);
                            parametros.Add("media", data);
                            t = fb.PostTaskAsync("me/photos", parametros);
                            break;

                        case TipoPost.Link:
                            if (string.IsNullOrEmpty(post.Link))
                            {
                                this.Erro = "O Link não foi enviado.";
                                return false;
                            }
                            parametros.Add("link", post.Link);
                            t = fb.PostTaskAsync("me/feed", parametros);
                            break;

                        default:
                            t = fb.PostTaskAsync("me/feed", parametros);
                            break;
                    }
                    await t;
                    if (t.IsFaulted)
                    {
                        this.Erro = t.Exception.Message;
                        return false;
                    }
                    // The response must contain an id. If the cast or lookup throws, the catch
                    // records the message and returns false, so true means the post returned an
                    // id.
                    _ = (string)((IDictionary<string, object>)t.Result)["id"];
                    return true;
                }
                catch (System.Exception ex)
                {
                    this.Erro = ex.Message;
                    return false;
                }
            }
            this.Erro = "Você não esta logado";
            return false;
        }
    }
}
