/*
 * Message cell whose constructor adds one destructive "Apagar" context action; tapping it
 * immediately broadcasts "Apagar" through MessagingCenter with the cell as sender, without
 * confirmation or any owner check.
 */
using System.Text;
using Weldelia.Mobile.Library;
using Xamarin.Forms;


namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class ReceivedMsg : NoSelectedViewCell
    {
        public ReceivedMsg()
        {
            InitializeComponent();
            ConfiguraMenu();

        }

        void ConfiguraMenu()
        {
            var apagar = new MenuItem
            {
                Text = Helpers.FormatHelper.GetString("Apagar"),
                Icon = "delete",
                IsDestructive = true
            };
            // The command parameter follows the cell's BindingContext.
            apagar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            apagar.Clicked += (sender, e) =>
            {
                MessagingCenter.Send(this, "Apagar");
            };
            ContextActions.Add(apagar);
        }
    }
}
