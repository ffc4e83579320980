/*
 * Draws a CustomFrame's background as a GradientDrawable filled with OutlineColor, stroked with
 * BorderWidth and BorderColor, and rounded by BorderRadius. The drawable is built when the element
 * is attached. It is rebuilt from scratch on every property change, whatever property changed, so
 * the native background follows the current values. Errors in either path go to
 * ErrorHelper.TratarErro and are not rethrown.
 */
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Droid.Library
{
    public class CustomFrameRenderer : VisualElementRenderer<CustomFrame>
    {
        GradientDrawable _normal;
        GradientDrawable _pressed;//not used
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Weldelia.Mobile.Library.CustomFrame> e)
        {
            try
            {
                // NewElement is null on detach; the dereference below then throws, the catch
                // handles it, and neither the drawable nor the base call runs.
                var customFrame = e.NewElement;

                _normal = new GradientDrawable();
                // The fill comes from OutlineColor, not from a separate background property.
                _normal.SetColor(customFrame.OutlineColor.ToAndroid());
                _normal.SetStroke(customFrame.BorderWidth, customFrame.BorderColor.ToAndroid());
                _normal.SetCornerRadius(customFrame.BorderRadius);

                SetBackgroundDrawable(_normal);

                base.OnElementChanged(e);
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementChanged), e2, false);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                // The sender is cast, not Element; a sender that is not a CustomFrame throws on
                // the next use and ends in the catch.
                var customFrame = sender as CustomFrame;

                _normal = new GradientDrawable();
                _normal.SetColor(customFrame.OutlineColor.ToAndroid());
                _normal.SetStroke(customFrame.BorderWidth, customFrame.BorderColor.ToAndroid());
                _normal.SetCornerRadius(customFrame.BorderRadius);

                SetBackgroundDrawable(_normal);
            }
            catch (Exception e2)
            {
                ErrorHelper.TratarErro(this, nameof(OnElementPropertyChanged), e2, false);
            }
        }
    }
}
