/*
 * Forwards native long clicks and clicks on a RelativeLayout's Android view to HandleLongPress and
 * HandleSinglePress on the attached RelativeLayoutLongClick.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Droid.Library
{
    public class RelativeLayoutLongClickRenderer : VisualElementRenderer<RelativeLayout>
    {
        RelativeLayoutLongClick view;

        public RelativeLayoutLongClickRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RelativeLayout> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            // Handlers are added only on first attach. They read the view field when fired, so an
            // element assigned later is used without resubscribing.
            if (e.OldElement == null)
            {
                LongClick += (sender, args) =>
                {
                    view.HandleLongPress(view, new System.EventArgs());
                };

                Click += (sender, args) =>
                {
                    view.HandleSinglePress(view, new System.EventArgs());
                };
            }

            // If the element is not a RelativeLayoutLongClick, view is null and a later click
            // throws.
            view = e.NewElement as RelativeLayoutLongClick;
        }
    }
}
