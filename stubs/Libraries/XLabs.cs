// Stand-in for XLabs (not served by any registry here): its service locator and the device,
// e-mail and app interfaces the project resolves. The Android implementations are in stubs/Android.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public interface IDependencyContainer
    {
        IDependencyContainer Register<T>(T instance) where T : class;

        IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T, new();

        IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;

        IResolver GetResolver();
    }

    public class SimpleContainer : IDependencyContainer, IResolver
    {
        private readonly Dictionary<Type, Func<IResolver, object>> _services = new Dictionary<Type, Func<IResolver, object>>();

        public IDependencyContainer Register<T>(T instance) where T : class
        {
            _services[typeof(T)] = r => instance;
            return this;
        }

        public IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T, new()
        {
            _services[typeof(T)] = r => new TImpl();
            return this;
        }

        public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            _services[typeof(T)] = r => func(r);
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            return _services.TryGetValue(typeof(T), out var create) ? (T)create(this) : null;
        }
    }

    public static class Resolver
    {
        private static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>() where T : class
        {
            return _resolver?.Resolve<T>();
        }
    }
}

namespace XLabs.Platform.Device
{
    public interface IDisplay
    {
        double Scale { get; }
    }

    public interface IDevice
    {
        string Id { get; }

        string Name { get; }

        string Manufacturer { get; }

        IDisplay Display { get; }
    }
}

namespace XLabs.Platform.Mvvm
{
    public interface IXFormsApp
    {
        event EventHandler Closing;

        event EventHandler<EventArgs> Error;

        event EventHandler Initialize;

        event EventHandler Resumed;

        event EventHandler Rotation;

        event EventHandler Startup;

        event EventHandler Suspended;
    }

    public interface IXFormsApp<TApp> : IXFormsApp
    {
        TApp AppContext { get; set; }
    }
}

namespace XLabs.Platform.Services
{
    /// <summary>
    /// This stub interface declares no members, while XLabs' ITextToSpeechService declares the
    /// speech methods.
    /// </summary>
    public interface ITextToSpeechService
    {
    }
}

namespace XLabs.Platform.Services.Email
{
    public interface IEmailService
    {
        bool CanSend { get; }

        void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments = null);
    }
}

namespace XLabs.Platform.Services.Media
{
    /// <summary>
    /// This stub interface declares no members, while XLabs' IMediaPicker declares photo and video
    /// selection and capture.
    /// </summary>
    public interface IMediaPicker
    {
    }
}

namespace XLabs.Forms.Services
{
    /// <summary>
    /// This stub interface declares no members, while XLabs' IFontManager declares font lookup and
    /// sizing.
    /// </summary>
    public interface IFontManager
    {
    }

    public class FontManager : IFontManager
    {
        public FontManager(XLabs.Platform.Device.IDisplay display)
        {
        }
    }
}
