/*
 * Plays a named video full screen with a MediaPlayer that draws on a VideoView's surface,
 * downloading the file first when no local copy exists. OnCreate registers the surface callbacks
 * and calls PopulaTela, which either prepares a player from the local file or hands off to
 * CarregarVideo; when that download finishes, CarregarVideo calls PopulaTela again with the
 * downloaded file name. Playback starts only in OnPrepared, which also builds a MediaController
 * that drives this activity's own IMediaPlayerControl members. Those members forward to mPlayer,
 * the shared state, where null means no video is loaded yet, and most of them return a neutral
 * value in that case.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Math = System.Math;
using Uri = System.Uri;
using Weldelia.Mobile.DependencyServices;
using Android.Content.PM;
using Android.Runtime;
namespace Weldelia.Mobile.Droid
{
    [Activity(Label = "Exibir Video", ScreenOrientation = ScreenOrientation.Sensor,
        LaunchMode = LaunchMode.SingleTop,
        Theme = "@style/Theme.AppCompat.Dark.NoActionBar.FullScreen")]
    public class ExibirVideoActivity : Activity, MediaPlayer.IOnPreparedListener, ISurfaceHolderCallback, MediaPlayer.IOnBufferingUpdateListener, MediaPlayer.IOnCompletionListener, MediaController.IMediaPlayerControl
    {
        /// <summary>
        /// Starts as the "video" extra, then becomes the downloaded file name before CarregarVideo
        /// re-enters PopulaTela.
        /// </summary>
        string _nomeVideo;
        /// <summary>
        /// Pauses first, so the stored "pos" matches the frame left on screen.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                if (mPlayer != null)
                {
                    mPlayer.Pause();
                    outState.PutInt("pos", mPlayer.CurrentPosition);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnSaveInstanceState", ex, false);
            }
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Seeks only when a player already exists; Bundle.GetInt yields 0 if "pos" was never
        /// stored.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            try
            {
                if (mPlayer == null)
                    return;
                mPlayer.SeekTo(savedInstanceState.GetInt("pos"));
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnRestoreInstanceState", ex, false);
            }
        }

        /// <summary>
        /// Only pauses; the player is kept, so it is not prepared again while this instance lives.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                if (mPlayer == null)
                    return;
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                mPlayer.Pause();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnPause", ex, false);
            }
        }
        /// <summary>
        /// Start offset read from the intent's "pos" extra in OnPrepared, which is separate from
        /// the "pos" saved in instance state.
        /// </summary>
        private int _posicao;
        MediaPlayer mPlayer;
        MediaController mc;
        /// <summary>
        /// Last percent from OnBufferingUpdate, handed to the controller through BufferPercentage.
        /// </summary>
        int _buffer;
        /// <summary>
        /// Last positive duration seen, returned by Duration when the player is gone or reports 0
        /// or less.
        /// </summary>
        int _duraction;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {

                // Android requires RequestWindowFeature before SetContentView, so this order must
                // stay.
                RequestWindowFeature(WindowFeatures.NoTitle);
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                Window.SetFlags(WindowManagerFlags.TranslucentNavigation, WindowManagerFlags.TranslucentNavigation);
                Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
                SetContentView(Resource.Layout.ExibirVideo);
                var vv = FindViewById<VideoView>(Resource.Id.video);
                // The VideoView is never given a source here; it only supplies the surface the
                // player draws on and the anchor for the controller.
                vv.Holder.AddCallback(this);
                PopulaTela();

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnCreate", ex, true);
            }
        }

        /// <summary>
        /// The guard at the top makes repeated calls from CarregarVideo's callbacks harmless once a
        /// player exists.
        /// </summary>
        void PopulaTela()
        {
            try
            {
                if (mPlayer != null) return;
                if (Intent.Extras != null && Intent.Extras.ContainsKey("video"))
                    _nomeVideo = Intent.Extras.GetString("video");

                if (!string.IsNullOrEmpty(_nomeVideo))
                {
                    var vv = FindViewById<VideoView>(Resource.Id.video);
                    var download = new DownloadHelper();
                    // A null result means there is no stored copy, so the download path takes over
                    // and this method runs again when it finishes.
                    var urivideo = download.CheckVideo(_nomeVideo);
                    if(urivideo == null)
                    {
                        CarregarVideo(vv);
                        return;
                    }
                    TxtPercentual.Text = "100 %";
                    mPlayer = new MediaPlayer();
                    mPlayer.SetOnBufferingUpdateListener(this);
                    mPlayer.SetOnCompletionListener(this);
                    mPlayer.SetOnPreparedListener(this);
                    mPlayer.SetScreenOnWhilePlaying(true);
                    // The System.Uri's AbsolutePath is parsed into an Android Uri, which
                    // SetDataSource accepts.
                    mPlayer.SetDataSource(this, global::Android.Net.Uri.Parse(urivideo.AbsolutePath));
                    try
                    {
                        mPlayer.Prepare();
                    }
                    catch (Exception e)
                    {
                        // A file that fails to prepare is treated as unusable: it is deleted and
                        // downloaded again with reload set, which allows only one more attempt.
                        mPlayer.Release();
                        mPlayer = null;
                        download = new DownloadHelper();
                        download.DeleteVideo(_nomeVideo);
                        Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                        this.CarregarVideo(vv, true);
                    }

                    ProgressContinuo.Visibility = TxtPercentual.Visibility = ViewStates.Gone;
                }
            }catch(Exception e)
            {
                var erro = e.Message.TraduzirMensagem();
                Toast.MakeText(this, erro, ToastLength.Long).Show();
            }  
        }

        /// <summary>
        /// The reload flag caps retries. On a first failure with reload false, the file is deleted
        /// and this runs again with true; if that attempt also fails, the file is deleted and it
        /// stops.
        /// </summary>
        async void CarregarVideo(VideoView videoView, bool reload = false)
        {
            try {
                IDownloadHelper download = new DownloadHelper().GetDownload(_nomeVideo, TipoRepositorio.Video);
                // Already downloaded: only the file name is swapped and playback setup runs on the
                // UI thread.
                if (download.Status == StatusDownload.Concluido)
                {
                    RunOnUiThread(()=> {
                        try
                        {
                            _nomeVideo = download.FileName;
                            PopulaTela();
                        }
                        catch(Exception e)
                        {
                            ErrorHelper.TratarErro(this, "CarregarVideo", e, false);
                            var d1 = new DownloadHelper();
                            d1.DeleteVideo(download.FileName);
                            if (reload == true) return;
                            CarregarVideo(videoView, true);
                        }
                    });
                    return;
                }
                var progressReporterHandle = download.ProgressReporter;
                // Progress text is wired only when the reporter is a
                // Progress<DownloadBytesProgress>; the download still starts otherwise.
                var progressCallbackHandler = progressReporterHandle as Progress<DownloadBytesProgress>;
                if (progressCallbackHandler != null)
                {
                    progressCallbackHandler.ProgressChanged += (object sender, DownloadBytesProgress args) =>
                    {
                        // P1 multiplies by 100 and keeps one decimal, so a PercentComplete of
                        // 0.457 shows as about 45.7 %.
                        RunOnUiThread(() => TxtPercentual.Text = string.Format("{0}", args.PercentComplete.ToString("P1")));
                        if (args.IsFinished)
                        {
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    _nomeVideo = download.FileName;
                                    PopulaTela();
                                }
                                catch
                                {
                                    var d = new DownloadHelper();
                                    d.DeleteVideo(download.FileName);
                                    if (reload == true) return;
                                    CarregarVideo(videoView, true);
                                }
                            });
                        }
                    };
                }
                // Skipping IniciarDownload while a download is running lets this screen follow
                // that download through the handler above instead of starting a second one.
                if(download.Status != StatusDownload.EmDownload)
                    download.IniciarDownload();
            }
            catch(Exception e)
            {
                ErrorHelper.TratarErro(this, "CarregarVideo", e, false);
            }
        }



        /// <summary>
        /// SurfaceCreated and SurfaceChanged both re-attach the display, so a new or resized
        /// surface keeps showing the video.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            if (mPlayer == null) return;
            mPlayer.SetDisplay(holder);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Console.WriteLine("SurfaceDestroyed");
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int w, int h)
        {
            if (mPlayer == null) return;
            mPlayer.SetDisplay(holder);
            Console.WriteLine("SurfaceChanged");
        }

        /// <summary>
        /// The controller gets this activity as its IMediaPlayerControl, so its buttons call the
        /// Start, Pause and SeekTo members below. The seek happens before Start, so playback
        /// resumes at the passed offset.
        /// </summary>
        public void OnPrepared(MediaPlayer player)
        {
            if (mPlayer == null) return;
            RunOnUiThread(() =>
            {
                try
                {
                    var vv = FindViewById<VideoView>(Resource.Id.video);
                    mPlayer.SetWakeMode(this, WakeLockFlags.Partial);
                    mc = new MediaController(this);
                    mc.SetMediaPlayer(this);
                    mc.SetAnchorView(vv);
                    vv.SetMediaController(mc);
                    mc.Enabled = true;
                    if (Intent.Extras != null && Intent.Extras.ContainsKey("pos"))
                    {
                        _posicao = Intent.Extras.GetInt("pos");
                        mPlayer.SeekTo(_posicao);
                    }
                    mPlayer.Start();

                    DisplayMetrics displayMetrics = Resources.DisplayMetrics;
                    WindowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
                    var altura = mPlayer.VideoHeight;
                    var largura = mPlayer.VideoWidth;

                    // Width is set to the screen width, and height keeps the video's aspect. For a
                    // 1920x1080 video on a 1080-pixel-wide screen, 1080/1920*1080 = 607.5, which
                    // Convert.ToInt32 rounds to 608.
                    int h = CalcularNovaAltura(altura, largura, displayMetrics);
                    vv.LayoutParameters.Width = Resources.DisplayMetrics.WidthPixels;
                    vv.LayoutParameters.Height = h;

                    vv.RequestLayout();
                    vv.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.HideNavigation;
                }
                catch (Exception e)
                {
                    ErrorHelper.TratarErro(this, "OnPrepared", e, false);
                }
            });
        }
        /// <summary>
        /// Both properties call FindViewById on every access instead of caching the view.
        /// </summary>
        public ProgressBar ProgressContinuo => FindViewById<ProgressBar>(Resource.Id.progress_continuo);
        public TextView TxtPercentual => FindViewById<TextView>(Resource.Id.txtPercentual);

        public void OnBufferingUpdate(MediaPlayer mp, int percent)
        {
            _buffer = percent;
        }

        public void OnCompletion(MediaPlayer mp)
        {
        }

        /// <summary>
        /// This is the buffering level the MediaController reads to draw its secondary progress.
        /// </summary>
        public int BufferPercentage
        {
            get
            {
                return this._buffer;
            }
        }

        public bool CanPause()
        {
            return true;
        }

        public bool CanSeekBackward()
        {
            return true;
        }

        public bool CanSeekForward()
        {
            return true;
        }

        public int CurrentPosition
        {
            get
            {
                if (mPlayer != null)
                    return mPlayer.CurrentPosition;
                return 0;
            }
        }

        /// <summary>
        /// The cached duration lets the controller keep a valid length while the player reports 0
        /// or less.
        /// </summary>
        public int Duration
        {
            get
            {
                if (mPlayer != null && mPlayer.Duration > 0)
                {
                    _duraction = mPlayer.Duration;
                    return mPlayer.Duration;
                }
                return _duraction;
            }
        }

        public bool IsPlaying
        {
            get
            {
                if (mPlayer != null)
                    return mPlayer.IsPlaying;
                return false;
            }
        }

        public void Pause()
        {
            try
            {
                if (mPlayer == null)
                    return;
                mPlayer.Pause();
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "Pause", e, false);
            }
        }

        public void SeekTo(int pos)
        {
            try
            {
                if (pos < 0)
                    mPlayer.Reset();
                if (mPlayer != null)
                    mPlayer.SeekTo(pos);
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "SeekTo", e, false);
            }
        }

        public void Start()
        {
            try
            {
                if (mPlayer != null)
                    mPlayer.Start();
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "Start", e, false);
            }
        }

        public int AudioSessionId
        {
            get { return mPlayer.AudioSessionId; }
        }

        /// <summary>
        /// Gives the height that keeps ratio ai:li when the width fills the screen minus a margin.
        /// The margin is in dp and converted with Xdpi/160: margin 16 at Xdpi 320 removes 32 px. If
        /// li is 0, the decimal division throws DivideByZeroException.
        /// </summary>
        public static int CalcularNovaAltura(int ai, int li, DisplayMetrics metrics , int margin = 0)
        {
            double novaLarg = metrics.WidthPixels - Math.Round(margin * (metrics.Xdpi / 160));

            var h = Convert.ToInt32((Convert.ToDecimal(ai) / Convert.ToDecimal(li)) * Convert.ToDecimal(novaLarg));
            return h;
        }

        /// <summary>
        /// Mirror of CalcularNovaAltura: it fits the height (screen height minus the margin) and
        /// returns the width that keeps ratio li:ai.
        /// </summary>
        public static int CalcularNovaLargura(int li, int ai, DisplayMetrics metrics, int margin = 0)
        {
            double novaAlt = metrics.HeightPixels - Math.Round(margin * (metrics.Xdpi / 160));

            var h = Convert.ToInt32((Convert.ToDecimal(li) / Convert.ToDecimal(ai)) * Convert.ToDecimal(novaAlt));
            return h;
        }
    }
}
