// Stand-in for DLToolkit.PageFactory (not served by any registry here): page models, the pages
// that show them (a page implements IBasePage<TPageModel>) and navigation on Xamarin.Forms,
// written from the project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.PageFactory
{
    /// <summary>Marks a page that shows a TPageModel as its BindingContext.</summary>
    public interface IBasePage<out TPageModel> where TPageModel : class
    {
    }

    public abstract class BasePageModel : BaseModel
    {
        public IPageFactory PageFactory => XamarinFormsPageFactory.Current;
    }

    public interface IPageFactory
    {
        IBasePage<TPageModel> GetPageAsNewInstance<TPageModel>(bool saveOrReplaceInCache = false) where TPageModel : class;

        IBasePage<TPageModel> GetPageFromCache<TPageModel>(bool resetPageModel = false) where TPageModel : class;

        void RemovePage<TPageModel>(IBasePage<TPageModel> page) where TPageModel : class;

        Task<bool> PopPageAsync(bool animated = true, bool resetPageModel = false);

        Task<bool> PopModalPageAsync(bool animated = true, bool resetPageModel = false);

        Task PopPagesToRootAsync(bool animated = true, bool resetPageModel = false);
    }

    public class PFNavigationPage : NavigationPage
    {
        public PFNavigationPage(Page root) : base(root)
        {
        }
    }

    public class XamarinFormsPageFactory : IPageFactory
    {
        private static readonly ConditionalWeakTable<object, Page> PagesOfModels = new ConditionalWeakTable<object, Page>();
        private readonly Dictionary<Type, Page> _cache = new Dictionary<Type, Page>();

        public XamarinFormsPageFactory()
        {
            Current = this;
        }

        internal static XamarinFormsPageFactory Current { get; private set; }

        public INavigation Navigation { get; private set; }

        public TNavigationPage Init<TMainPageModel, TNavigationPage>() where TMainPageModel : class where TNavigationPage : NavigationPage
        {
            var root = (Page)GetPageAsNewInstance<TMainPageModel>(true);
            var navigationPage = (TNavigationPage)Activator.CreateInstance(typeof(TNavigationPage), root);
            Navigation = navigationPage.Navigation;
            return navigationPage;
        }

        public IBasePage<TPageModel> GetPageAsNewInstance<TPageModel>(bool saveOrReplaceInCache = false) where TPageModel : class
        {
            var pageType = typeof(TPageModel).Assembly.GetTypes()
                .FirstOrDefault(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && t.GetInterfaces().Contains(typeof(IBasePage<TPageModel>)))
                ?? throw new InvalidOperationException("No page shows " + typeof(TPageModel).Name);
            var model = Activator.CreateInstance<TPageModel>();
            var page = (Page)Activator.CreateInstance(pageType);
            PagesOfModels.AddOrUpdate(model, page);
            page.BindingContext = model;
            if (saveOrReplaceInCache)
                _cache[typeof(TPageModel)] = page;
            return (IBasePage<TPageModel>)page;
        }

        public IBasePage<TPageModel> GetPageFromCache<TPageModel>(bool resetPageModel = false) where TPageModel : class
        {
            if (!resetPageModel && _cache.TryGetValue(typeof(TPageModel), out var page))
                return (IBasePage<TPageModel>)page;
            return GetPageAsNewInstance<TPageModel>(true);
        }

        /// <summary>After the pushes already asked for, which on the device start at once.</summary>
        public void RemovePage<TPageModel>(IBasePage<TPageModel> page) where TPageModel : class
        {
            _cache.Remove(typeof(TPageModel));
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigation.NavigationStack.Contains((Page)page))
                    Navigation.RemovePage((Page)page);
            });
        }

        public async Task<bool> PopPageAsync(bool animated = true, bool resetPageModel = false)
        {
            return await Navigation.PopAsync(animated) != null;
        }

        public async Task<bool> PopModalPageAsync(bool animated = true, bool resetPageModel = false)
        {
            return await Navigation.PopModalAsync(animated) != null;
        }

        public Task PopPagesToRootAsync(bool animated = true, bool resetPageModel = false)
        {
            return Navigation.PopToRootAsync(animated);
        }

        internal static Page PageOf(object model)
        {
            return PagesOfModels.TryGetValue(model, out var page) ? page : null;
        }
    }

    public static class PageFactoryExtensions
    {
        public static TPageModel GetPageModel<TPageModel>(this IBasePage<TPageModel> page) where TPageModel : class
        {
            return ((Page)page).BindingContext as TPageModel;
        }

        public static IBasePage<TPageModel> GetPage<TPageModel>(this TPageModel pageModel) where TPageModel : class
        {
            return XamarinFormsPageFactory.PageOf(pageModel) as IBasePage<TPageModel>;
        }

        public static IBasePage<TPageModel> SendActionToPageModel<TPageModel>(this IBasePage<TPageModel> page, Action<TPageModel> action) where TPageModel : class
        {
            action(page.GetPageModel());
            return page;
        }

        public static IBasePage<TPageModel> PushPage<TPageModel>(this IBasePage<TPageModel> page, bool animated = true) where TPageModel : class
        {
            Device.BeginInvokeOnMainThread(() => XamarinFormsPageFactory.Current.Navigation.PushAsync((Page)page, animated));
            return page;
        }

        public static IBasePage<TPageModel> PushModalPage<TPageModel>(this IBasePage<TPageModel> page, bool animated = true) where TPageModel : class
        {
            Device.BeginInvokeOnMainThread(() => XamarinFormsPageFactory.Current.Navigation.PushModalAsync((Page)page, animated));
            return page;
        }
    }

    public class PageFactoryCommand : Command
    {
        public PageFactoryCommand(Action execute) : base(execute)
        {
        }

        public PageFactoryCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute)
        {
        }
    }

    public class PageFactoryCommand<T> : Command
    {
        public PageFactoryCommand(Action<T> execute) : base(o => execute((T)o))
        {
        }

        public PageFactoryCommand(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o))
        {
        }
    }
}
