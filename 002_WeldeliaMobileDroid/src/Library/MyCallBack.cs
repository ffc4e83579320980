/*
 * Implements the AppCompat ActionMode callback with no behavior of its own. Create, prepare and
 * item click all return true, so the mode is created and every click counts as handled. Destroy
 * and Dispose do nothing.
 */
using System;
using Android.Support.V7.View;
using Android.Views;

namespace Weldelia.Mobile.Droid.Library
{
    public class myCallBack : Java.Lang.Object, ActionMode.ICallback
    {
        public void Dispose()
        {

        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return true;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {

        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }
    }
}
