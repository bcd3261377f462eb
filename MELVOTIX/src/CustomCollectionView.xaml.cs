/*
 * Subclasses CollectionView without adding any members or changing its behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public class CustomCollectionView : CollectionView
    {
        public CustomCollectionView()
        {
        }
    }
}
