// Stand-in for the Android host: the Android Support libraries (v4 NotificationCompat and MenuItemCompat, v7 AppCompat, Design TabLayout).
using System;
using System.Collections.Generic;
using AActivity = Android.App.Activity;
using ABitmap = Android.Graphics.Bitmap;
using AContext = Android.Content.Context;
using AImageView = Android.Widget.ImageView;
using AIMenu = Android.Views.IMenu;
using AIMenuItem = Android.Views.IMenuItem;
using ANotification = Android.App.Notification;
using ANotificationFlags = Android.App.NotificationFlags;
using APendingIntent = Android.App.PendingIntent;
using ATextView = Android.Widget.TextView;
using AUri = Android.Net.Uri;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using IJavaObject = Android.Runtime.IJavaObject;

namespace Android.Support.Design.Widget
{
    /// <summary>A row of tabs; selecting one tells the tabbed page renderer that owns it.</summary>
    public class TabLayout : AViewGroup
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private int _indicatorColor;

        public TabLayout(AContext context) : base(context)
        {
        }

        public int TabCount => _tabs.Count;

        public int SelectedTabPosition { get; private set; } = -1;

        internal Action<int> TabSelected { get; set; }

        public Tab NewTab()
        {
            return new Tab(this);
        }

        public void AddTab(Tab tab)
        {
            _tabs.Add(tab ?? throw new ArgumentNullException(nameof(tab)));
            // The first tab becomes selected without TabSelected being called, while Android's
            // TabLayout, on adding the first tab, selects it and notifies its listener.
            if (SelectedTabPosition < 0)
                SelectedTabPosition = 0;
        }

        public Tab GetTabAt(int index)
        {
            return index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        }

        public void SetSelectedTabIndicatorColor(int color)
        {
            _indicatorColor = color;
        }

        private void Select(Tab tab)
        {
            var index = _tabs.IndexOf(tab);
            if (index < 0)
                return;
            SelectedTabPosition = index;
            // TabSelected is called again when the tab was already selected, unlike Android, which
            // reports that case as a reselection through onTabReselected.
            TabSelected?.Invoke(index);
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
            }

            public string Text { get; private set; }

            public AView CustomView { get; set; }

            public int Position => _parent._tabs.IndexOf(this);

            public bool IsSelected => Position >= 0 && Position == _parent.SelectedTabPosition;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetCustomView(AView view)
            {
                CustomView = view;
                return this;
            }

            public void Select()
            {
                _parent.Select(this);
            }
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityMax = 2;

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigPictureStyle : Style
        {
            public BigPictureStyle()
            {
            }

            internal ABitmap Picture { get; private set; }

            public BigPictureStyle BigPicture(ABitmap b)
            {
                Picture = b;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _text;
            private bool _autoCancel;
            private APendingIntent _contentIntent;
            private ABitmap _largeIcon;
            private int _priority;
            private int _smallIcon;
            private AUri _sound;
            private Style _style;

            /// <summary>
            /// The context is ignored in this stub.
            /// </summary>
            public Builder(AContext context)
            {
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _autoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(APendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetLargeIcon(ABitmap icon)
            {
                _largeIcon = icon;
                return this;
            }

            public Builder SetPriority(int pri)
            {
                _priority = pri;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _smallIcon = icon;
                return this;
            }

            public Builder SetSound(AUri sound)
            {
                _sound = sound;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                _style = style;
                return this;
            }

            public ANotification Build()
            {
                // The style given to SetStyle, such as a big picture, is not carried into the
                // built notification, unlike Android, where Build applies it.
                var notification = new ANotification
                {
                    ContentIntent = _contentIntent,
                    Flags = _autoCancel ? ANotificationFlags.AutoCancel : 0,
                    Icon = _smallIcon,
                    LargeIcon = _largeIcon,
                    Priority = _priority,
                    Sound = _sound
                };
                notification.Extras.PutString(ANotification.ExtraTitle, _title);
                notification.Extras.PutString(ANotification.ExtraText, _text);
                return notification;
            }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(AContext context)
        {
            return new NotificationManagerCompat();
        }

        public void Cancel(string tag, int id)
        {
            StandIn.Phone.Cancel(tag, id);
        }
    }
}

namespace Android.Support.V4.View
{
    public static class MenuItemCompat
    {
        public const int ShowAsActionIfRoom = 1;

        /// <summary>Menus are drawn by the phone program, which decides where items go: nothing to do here.</summary>
        public static void SetShowAsAction(AIMenuItem item, int actionEnum)
        {
        }
    }
}

namespace Android.Support.V7.View
{
    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract AIMenu Menu { get; }

        public abstract string Title { get; set; }

        public interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, AIMenuItem item);

            bool OnCreateActionMode(ActionMode mode, AIMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, AIMenu menu);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : AActivity
    {
        public virtual void OnSupportActionModeStarted(Android.Support.V7.View.ActionMode mode)
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatImageView : AImageView
    {
        public AppCompatImageView(AContext context) : base(context)
        {
        }
    }

    public class AppCompatButton : ATextView
    {
        public AppCompatButton(AContext context) : base(context)
        {
        }
    }

    public class Toolbar : AViewGroup
    {
        public Toolbar(AContext context) : base(context)
        {
        }
    }
}
