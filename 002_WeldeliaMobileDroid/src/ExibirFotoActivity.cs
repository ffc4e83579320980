/*
 * Shows one downloaded photo full screen with pinch and pan zoom, waiting for the download first
 * when needed. OnCreate sets up a full-screen window, inflates the layout and calls CarregarFoto.
 * CarregarFoto reads the file name from the "foto" extra and asks DownloadHelper for that
 * download. A finished file is decoded and shown at once. An unreadable file is deleted and the
 * load is tried one more time. Otherwise, if the device is online, a progress handler shows the
 * percentage and displays the image when the download ends, and the download is started if it is
 * not already running. The fields img and mAttacher are shared by both display paths and released
 * in OnBackPressed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Weldelia.Mobile.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Weldelia.Mobile.DependencyServices;
    using Weldelia.Mobile.Droid.Services;
    using Weldelia.Mobile.Helpers;
    using UK.CO.Senab.Photoview;
    using static Android.Views.ViewGroup;

    [Activity(Theme = "@style/Theme.AppCompat.Dark.NoActionBar.FullScreen", ScreenOrientation = ScreenOrientation.Sensor, LaunchMode = LaunchMode.SingleTop)]
    public class ExibirFotoActivity : Activity
    {
        /// <summary>
        /// Set from the "foto" extra; if the extra is absent, it keeps its previous value, which
        /// may be null.
        /// </summary>
        private string _nomeFoto;
        /// <summary>
        /// Bitmap on screen; it is disposed before each new decode and on back press.
        /// </summary>
        private Bitmap img;
        /// <summary>
        /// Adds zoom and pan to ImgFoto; a new one is created each time a bitmap is shown.
        /// </summary>
        private UK.CO.Senab.Photoview.PhotoViewAttacher mAttacher;

        /// <summary>
        /// These properties call FindViewById on every access, so they return null before
        /// SetContentView or when the current content lacks that id.
        /// </summary>
        public ProgressBar ProgressContinuo => FindViewById<ProgressBar>(Resource.Id.progressBarMapaAvaliacoes);
        public TextView TxtPercentual => FindViewById<TextView>(Resource.Id.txtPercentual);
        public ImageView ImgFoto => FindViewById<ImageView>(Resource.Id.imgExibirFotoFoto);

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        public override void OnBackPressed()
        {
            // Finish replaces the base back handling; the view is then cleared so it no longer
            // points at the disposed bitmap.
            Finish();
            img?.Dispose();
            mAttacher?.Dispose();
            ImgFoto.SetImageBitmap(null);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                // Android requires window features to be requested before SetContentView, so this
                // order must be kept.
                RequestWindowFeature(WindowFeatures.NoTitle);
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                Window.SetFlags(WindowManagerFlags.TranslucentNavigation, WindowManagerFlags.TranslucentNavigation);
                // User interaction can bring the navigation bar back, which is why the PhotoTap
                // handler reapplies this flag.
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.HideNavigation;
                SetContentView(Resource.Layout.exibir_foto);
                CarregarFoto();
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, nameof(OnCreate), exception, false);
            }
        }

        /// <summary>
        /// Called without await, so every exception is handled inside. reload marks the second
        /// attempt and limits retries to one.
        /// </summary>
        private async void CarregarFoto(bool reload = false)
        {
            try
            {
                if (Intent.Extras != null && Intent.Extras.ContainsKey("foto"))
                {
                    _nomeFoto = Intent.Extras.GetString("foto");
                }

                var download = new DownloadHelper().GetDownload(_nomeFoto, TipoRepositorio.Foto);
                // Releases the previous bitmap, which matters when this runs again on the reload
                // path.
                img?.Dispose();

                if (download.Status == StatusDownload.Finished)
                {
                    // DecodeFile returns null when the file cannot be decoded; the null branch
                    // below handles that case.
                    img = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                    if (img != null)
                    {
                        RunOnUiThread(() =>
                        {
                            ImgFoto.SetImageBitmap(img);
                            mAttacher = new PhotoViewAttacher(ImgFoto);
                            mAttacher.Update();
                            mAttacher.PhotoTap += (sender, args) =>
                            {
                                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.HideNavigation;
                            };
                            ProgressContinuo.Visibility = ViewStates.Gone;
                            TxtPercentual.Visibility = ViewStates.Gone;
                            ImgFoto.Visibility = ViewStates.Visible;
                        });
                        return;
                    }
                    // The bad file is deleted and CarregarFoto(true) asks for the download again.
                    // That download is then no longer Finished, so it goes through the online
                    // check and the download path.
                    new DownloadHelper().DeleteImage(download.FileName);
                    if (!reload)
                    {
                        CarregarFoto(true);
                    }

                    return;
                }

                // When offline, the content has been replaced and no download is started.
                if (!await TestarOnLineParaConteudo())
                {
                    return;
                }

                // Progress is hooked only when the reporter is a Progress<DownloadBytesProgress>.
                // The handler may run off the UI thread, so view changes go through RunOnUiThread.
                var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                if (progress != null)
                {
                    progress.ProgressChanged += (sender, args) =>
                        {
                            RunOnUiThread(() =>
                            {
                                // P1 multiplies the fraction by 100 and keeps one decimal, e.g.
                                // 0.425 shows as 42.5 % (the layout depends on the culture).
                                TxtPercentual.Text = $"{args.PercentComplete.ToString("P1")}";
                            });
                            // The file is decoded only on the final event; if it fails, the file
                            // is deleted and the percentage stays on screen.
                            if (args.IsFinished)
                            {
                                img = BitmapFactory.DecodeFile(download.Uri.AbsolutePath);
                                if (img == null)
                                {
                                    /* imagem não pode ser aprendia */
                                    new DownloadHelper().DeleteImage(download.FileName);
                                    return;
                                }

                                RunOnUiThread(() =>
                                {
                                    ImgFoto.SetImageBitmap(img);
                                    mAttacher = new PhotoViewAttacher(ImgFoto);
                                    mAttacher.Update();
                                    ProgressContinuo.Visibility = ViewStates.Gone;
                                    TxtPercentual.Visibility = ViewStates.Gone;
                                    ImgFoto.Visibility = ViewStates.Visible;
                                });
                            }
                        };
                }

                // An InProgress download only gets the handler attached and is not started again.
                if (download.Status != StatusDownload.InProgress)
                {
                    download.IniciarDownload();
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, nameof(CarregarFoto), exception, false);
            }
        }

        /// <summary>
        /// Returns true when online. Offline, it replaces the whole content with a black, centred
        /// no-network image and returns false.
        /// </summary>
        private async Task<bool> TestarOnLineParaConteudo()
        {
            var isOnline = await UnitOfWork.Current.IsOnline();
            if (!isOnline)
            {
                // The id is reused so that ImgFoto still finds this view after the content is
                // replaced.
                ImageView imagem = new ImageView(this)
                {
                    Id = Resource.Id.imgExibirFotoFoto
                };
                imagem.SetBackgroundColor(Color.Black);
                imagem.SetScaleType(ImageView.ScaleType.Center);
                imagem.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                imagem.SetImageResource(Resource.Drawable.semrede);
                SetContentView(imagem);
                return false;
            }

            return true;
        }
    }
}
