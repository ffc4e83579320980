using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

// BuscarUsuarios.xaml has no x:Class (the page writes its own InitializeComponent), so its resource is named here.
[assembly: XamlResourceId("Weldelia.Mobile.src.Views.Pages.BuscarUsuarios.xaml", "src/Views/Pages/BuscarUsuarios.xaml", typeof(Weldelia.Mobile.Views.Pages.BuscarUsuarios))]
