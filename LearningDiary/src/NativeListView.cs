/*
 * Declares a ListView subclass that passes its caching strategy straight to the base.
 */
using Xamarin.Forms;

namespace LearningDiary
{
	public class NativeListView : ListView
	{
		public NativeListView(ListViewCachingStrategy strategy) : base(strategy)
		{
		}

    }
}
