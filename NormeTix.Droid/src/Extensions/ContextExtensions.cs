using Android.App;
using Android.Content;

namespace NormeTix.Droid.Extensions
{
	public static class ContextExtensions
	{
		/// <summary>
		/// Unwraps ContextWrapper layers until an Activity is found. Returns null for a null
		/// context or when unwrapping ends on a context that is not an Activity.
		/// </summary>
		public static Activity GetActivity(this Context context)
		{
			while (context != null && !(context is Activity) && context is ContextWrapper)
			{
				context = ((ContextWrapper) context).BaseContext;
			}

			return context as Activity;
		}
	}
}
