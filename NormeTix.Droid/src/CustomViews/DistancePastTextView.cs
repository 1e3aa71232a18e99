/*
 * Text view that holds a distance as plain text. SetValueInMeters writes the string unchanged, and
 * GetValueInMeters reads it back.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace NormeTix.Droid.CustomViews
{
	public class DistancePastTextView : TextView
	{
		public DistancePastTextView(Context context) : base(context)
		{
		}
		public DistancePastTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		public DistancePastTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}
		public DistancePastTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		public void SetValueInMeters(string text)
		{
			SetText(text, TextView.BufferType.Normal);
		}

		/// <summary>
		/// Returns the current text, or an empty string when the text is blank. For example, "  "
		/// gives "" and "12" gives "12".
		/// </summary>
		public string GetValueInMeters()
		{
			var dataArray = Text.ToCharArray();
			if (dataArray != null && !string.IsNullOrWhiteSpace(new string(dataArray)))
			{
				return new string(dataArray);
			}

			return string.Empty;
		}
	}
}
