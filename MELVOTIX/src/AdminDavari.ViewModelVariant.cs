/*
 * Admin page that, whenever its binding context changes, builds a fresh AdminViewModel and shows
 * its AllItemsDavar collection in the DavariList view.
 */
using FFImageLoading.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AdminDavari : ContentPage
  {
    public AdminDavari()
    {
      InitializeComponent();

      // Each later BindingContext change runs the handler, which rebuilds the list from a new view
      // model.
      this.BindingContextChanged += new EventHandler(OnBindingContextChanged);
    }

    private void OnBindingContextChanged(object sender, EventArgs e)
    {
      AdminViewModel viewModel = new AdminViewModel();
      DavariList.ItemsSource = viewModel.AllItemsDavar;
      DavariList.ItemsSource = viewModel.AllItemsDavar;
      // Cast<object>() lets LINQ count the non-generic IEnumerable that ItemsSource exposes.
      if (DavariList.ItemsSource.Cast<object>().Count() == 0)
      {
        viewModel.IsAlternTextVisible = "False";
      }
      else
      {
        viewModel.IsAlternTextVisible = "False";
      }
    }

  }
}
