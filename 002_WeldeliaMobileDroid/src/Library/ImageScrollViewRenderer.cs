/*
 * Shows an ImageScrollView's image as a zoomable native ImageView. OnElementChanged only hooks
 * SizeChanged, and every size change calls Show with the element's ImageSource path. Show builds a
 * fresh ImageView sized to the element's current width and height, makes it the native control and
 * attaches a PhotoViewAttacher to it. Taps on the photo or on the view run the element's Tappad
 * command.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Net;
using Android.Widget;
using UK.CO.Senab.Photoview;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Image = Xamarin.Forms.Image;
using View = Xamarin.Forms.View;
using VisualElement = Xamarin.Forms.VisualElement;

namespace Weldelia.Mobile.Droid.Library
{
    public class ImageScrollViewRenderer : ViewRenderer<ImageScrollView, ImageView>
    {
        PhotoViewAttacher mAttacher;
        ImageView imageView;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var image = Element;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ImageScrollView> e)
        {
            try
            {
                base.OnElementChanged(e);

                // The hookup runs only for the first element attached, so a replaced element adds
                // no second SizeChanged handler.
                if (e.OldElement != null || Element == null)
                    return;

                Context c = Context;
                // Waiting for SizeChanged means Show reads laid-out sizes; each resize rebuilds
                // the image view.
                Element.SizeChanged += (object sender, EventArgs args) =>
                {
                    ImageScrollView image = Element;
                    if (!string.IsNullOrEmpty(image.ImageSource))
                    {
                        Show(image.ImageSource);
                    }
                };

            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }
        }

        public void Show(string path)
        {
            try
            {
                // The previous view is removed first, so repeated Show calls don't stack image
                // views.
                if (imageView != null)
                    RemoveView(imageView);

                // Convert.ToInt32 rounds the double sizes with halves going to even: 320.6 becomes
                // 321 and 320.5 becomes 320.
                int width = Convert.ToInt32(Element.Width);
                int height = Convert.ToInt32(Element.Height);

                imageView = new ImageView(Forms.Context)
                {
                    LayoutParameters = new Android.App.ActionBar.LayoutParams(width, height)
                };

                imageView.SetImageURI(Android.Net.Uri.Parse(path));

                SetNativeControl(imageView);

                mAttacher = new PhotoViewAttacher(imageView, true);

                mAttacher.Update();
                // The attacher's PhotoTap and the view's Click both go to the same handler.
                mAttacher.PhotoTap += ImageViewOnClick;
                imageView.Click += ImageViewOnClick;
            }
            catch(Exception e)
            {
                // Unlike OnElementChanged, this call leaves TratarErro's last argument at its
                // default.
                ErrorHelper.TratarErro(this, nameof(Show), e);
            }
        }

        void ImageViewOnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                // CanExecute is checked first, so a command that refuses true doesn't run; a null
                // Tappad throws and lands in the catch.
                if (Element.Tappad.CanExecute(true))
                    Element.Tappad.Execute(true);
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, nameof(ImageViewOnClick), e);
            }
        }
    }
}
