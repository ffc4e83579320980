/*
 * Lets the user frame their profile photo by panning and pinching. Each gesture adjusts a zoom
 * factor and two offsets, and those values feed a crop transformation that the image reapplies.
 * The profile is loaded without waiting when the view model is built, so ImageUrl shows a fallback
 * image name until a photo name arrives. Reset returns to an unzoomed circular preview, and each
 * gesture update replaces that preview with a crop.
 */
using DLToolkit.PageFactory;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class AlterarFotoViewModel: BasePageModel
    {
        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public UsuarioPerfilModel Usuario
        {
            get { return GetField<UsuarioPerfilModel>(); }
            set { SetField(value); }
        }
        public string ImageUrl
        {
            get
            {
                // Falls back to the fixed image name "SemFoto_original" while the profile is not
                // loaded or has no photo.
                if (!String.IsNullOrEmpty(Usuario?.Foto))
                    return @"http://photos.example/small/" + Usuario.Foto;
                return "SemFoto_original";
            }
        }
        public string ImageTmp
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public string Background
        {
            get { return FormatHelper.GetImageName("background2internas"); }
        }

        public double CurrentZoomFactor
        {
            get { return GetField<double>(); }
            set { SetField(value); }
        }
        public double CurrentXOffset
        {
            get { return GetField<double>(); }
            set { SetField(value); }
        }
        public double CurrentYOffset
        {
            get { return GetField<double>(); }
            set { SetField(value); }
        }
        public List<ITransformation> Transformations
        {
            get { return GetField<List<ITransformation>>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// mX and mY are the offsets saved when the last gesture ended. Each new gesture adds to
        /// them instead of starting from zero.
        /// </summary>
        double mX, mY;
        /// <summary>
        /// Small negative ratio: dragging 100 units right gives 100 × -0.0015 = -0.15 added to the
        /// base offset, so the crop moves against the finger.
        /// </summary>
        double mRatioPan = -15.0f / 10000.0f;
        double mRatioZoom = 0.8f;

        /// <summary>
        /// Load is async void and is not awaited, so Usuario may still be null after the
        /// constructor returns.
        /// </summary>
        public AlterarFotoViewModel()
        {
            try
            {
                Titulo = FormatHelper.GetString("MinhaFoto");
                Reset();
                Load();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        async void Load()
        {
            try
            {
                Usuario = await new UsuarioMobileService(App.UnitOfWork).ObterPerfil(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        public void ReloadImage()
        {
            try
            {
                var current = ImageTmp;
                // The new list replaces the circle preview with a crop built from the current zoom
                // and offsets.
                Transformations = new List<ITransformation> { new CropTransformation(CurrentZoomFactor, CurrentXOffset, CurrentYOffset) };

                // Only a Default action is given, so it runs on every platform. Setting ImageTmp
                // to null and back to the same value produces two changes, which prompts anything
                // bound to it to load again with the new transformations.
                Device.OnPlatform(Default: () =>
                {
                    ImageTmp = null;
                    ImageTmp = current;
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ReloadImage", ex);
            }
        }

        public void Reset()
        {
            CurrentZoomFactor = 1;
            CurrentXOffset = 0;
            CurrentYOffset = 0;
            // The circle transformation takes a border width of 2 and a light grey border colour.
            Transformations = new List<ITransformation> { new CircleTransformation(2, "#dddddd") };
        }

        public void PanImage(PanUpdatedEventArgs e)
        {
            try
            {
                // When a gesture ends, its result becomes the base for the next one. Without this
                // step, each new drag would jump back to the old position.
                if (e.StatusType == GestureStatus.Completed)
                {
                    mX = CurrentXOffset;
                    mY = CurrentYOffset;
                }
                else if (e.StatusType == GestureStatus.Running)
                {
                    CurrentXOffset = e.TotalX * mRatioPan + mX;
                    CurrentYOffset = e.TotalY * mRatioPan + mY;
                    ReloadImage();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PanImage", ex);
            }
        }

        public void PinchImage(PinchGestureUpdatedEventArgs e)
        {
            try
            {
                if (e.Status == GestureStatus.Completed)
                {
                    mX = CurrentXOffset;
                    mY = CurrentYOffset;
                }
                else if (e.Status == GestureStatus.Running)
                {
                    // The scale is applied relative to the current zoom and damped by roughly 0.8.
                    // For example, a scale of 1.1 at zoom 1 gives 1 + 0.1 × 1 × 0.8 = 1.08.
                    CurrentZoomFactor += (e.Scale - 1) * CurrentZoomFactor * mRatioZoom;
                    // Zoom is never allowed below 1, so the user cannot shrink the photo below its
                    // original framing.
                    CurrentZoomFactor = Math.Max(1, CurrentZoomFactor);
                    // During a pinch, the offsets follow the pinch origin with the same pan ratio,
                    // on top of the saved base.
                    CurrentXOffset = e.ScaleOrigin.X * mRatioPan + mX;
                    CurrentYOffset = e.ScaleOrigin.Y * mRatioPan + mY;
                    ReloadImage();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PinchImage", ex);
            }
        }
    }
}
