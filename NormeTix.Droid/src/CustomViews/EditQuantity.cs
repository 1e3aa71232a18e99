/*
 * Combines three dimension fields and a quantity field into one view, each field wrapped in a
 * TextInputLayout and raising its own change event. Every edit to a dimension passes through
 * QuantityPartFilter, which builds the text as it would be after the edit and rejects it if the
 * product of the shown dimensions would go over 9999999. When ShouldCalculateQuantity is on, each
 * dimension edit recomputes that product through CalculateQuantity and writes it into the quantity
 * field. Writing the quantity field raises QuantityValueChanged in turn. The Show flags decide
 * both which fields are visible and which factors enter the product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.Extensions;
using Java.Lang;
using Google.Android.Material.TextField;

namespace NormeTix.Droid.CustomViews
{
	/// <summary>
	/// Editor for length, width and depth whose product can fill the quantity, kept at or below
	/// 9999999.
	/// </summary>
	public class EditQuantity : FrameLayout
	{
		TextInputLayout _tilLength;
		TextInputLayout _tilWidth;
		TextInputLayout _tilDepth;
		TextInputLayout _tilQuantity;

		TextInputEditText _editLength;
		TextInputEditText _editWidth;
		TextInputEditText _editDepth;
		TextInputEditText _editQuantity;

		bool _showLength;
		bool _showWidth;
		bool _showDepth;
		/// <summary>
		/// Only read back by the getter; turning calculation on or off takes effect through
		/// subscribing or unsubscribing the text handlers in the setter.
		/// </summary>
		bool _shouldCalculateQuantity;
		string _unitName;

		public event EventHandler LengthValueChanged;
		public event EventHandler WidthValueChanged;
		public event EventHandler DepthValueChanged;
		public event EventHandler QuantityValueChanged;

		/// <summary>
		/// Not applied until SetTitles runs, which only the QuantityTitle and UnitName setters
		/// call, so the hints keep the layout's values until one of them is set.
		/// </summary>
		string _quantityTitle = "Quantity";

		public EditQuantity(Context context) : base(context)
		{
			Setup(null);
		}

		public EditQuantity(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Setup(attrs);
		}

		public EditQuantity(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Setup(attrs);
		}

		/// <summary>
		/// CalculateQuantity reads these flags on every call, so changing one alters both the
		/// visible fields and the next product.
		/// </summary>
		public bool ShowLength
		{
			get => _showLength;
			set
			{
				_showLength = value;
				CheckVisibleUnits();
			}
		}

		public bool ShowWidth
		{
			get => _showWidth;
			set
			{
				_showWidth = value;
				CheckVisibleUnits();
			}
		}

		public bool ShowDepth
		{
			get => _showDepth;
			set
			{
				_showDepth = value;
				CheckVisibleUnits();
			}
		}

		public bool ShouldCalculateQuantity
		{
			get => _shouldCalculateQuantity;
			set
			{
				_shouldCalculateQuantity = value;
				// Subscribing and unsubscribing per set means setting true twice adds the handler
				// twice.
				if (value)
				{
					_editLength.TextChanged += Edit_TextChanged;
					_editWidth.TextChanged += Edit_TextChanged;
					_editDepth.TextChanged += Edit_TextChanged;
				}
				else
				{
					_editLength.TextChanged -= Edit_TextChanged;
					_editWidth.TextChanged -= Edit_TextChanged;
					_editDepth.TextChanged -= Edit_TextChanged;
				}
				}
		}

		public string QuantityTitle
        {
			get => _quantityTitle;
			set
            {
				_quantityTitle = value;
				SetTitles();
            }
        }

		public string UnitName
		{
			get => _unitName;
			set
			{
				_unitName = value;
				SetTitles();
			}
		}

		public decimal? LengthValue
		{
			get
			{
				// Empty or unparsable text such as "." gives null, which CalculateQuantity then
				// counts as 1; parsing uses the current culture.
				if (!decimal.TryParse(_editLength.Text, out decimal amount))
				{
					return null;
				}

				return amount;
			}
			set
			{
				// Setting Text raises TextChanged, so this fires LengthValueChanged and, with
				// calculation on, recomputes the quantity.
				_editLength.Text = value == null ? "" : value.Value.ToString();
			}
		}

		public decimal? WidthValue
		{
			get
			{
				if (!decimal.TryParse(_editWidth.Text, out decimal amount))
				{
					return null;
				}

				return amount;
			}
			set
			{
				_editWidth.Text = value == null ? "" : value.Value.ToString();
			}
		}

		public decimal? DepthValue
		{
			get
			{
				if (!decimal.TryParse(_editDepth.Text, out decimal amount))
				{
					return null;
				}

				return amount;
			}
			set
			{
				_editDepth.Text = value == null ? "" : value.Value.ToString();
			}
		}

		public decimal? QuantityValue
		{
			get
			{
				if (!decimal.TryParse(_editQuantity.Text, out decimal amount))
				{
					return null;
				}

				return amount;
			}
			set
			{
				// A null quantity clears the field; any write here raises QuantityValueChanged.
				_editQuantity.Text = value == null ? "" : value.Value.ToString();
			}
		}

		void Setup(IAttributeSet attrs)
		{
			// Inflating with this view as root attaches the layout's children here, which the
			// FindViewById calls below rely on.
			LayoutInflater.From(Context).Inflate(Resource.Layout.layout_edit_quantity, this);

			_tilLength = FindViewById<TextInputLayout>(Resource.Id.tilLength);
			_tilWidth = FindViewById<TextInputLayout>(Resource.Id.tilWidth);
			_tilDepth = FindViewById<TextInputLayout>(Resource.Id.tilDepth);
			_tilQuantity = FindViewById<TextInputLayout>(Resource.Id.tilQuantity);

			_editLength = FindViewById<TextInputEditText>(Resource.Id.editLength);
			_editWidth = FindViewById<TextInputEditText>(Resource.Id.editWidth);
			_editDepth = FindViewById<TextInputEditText>(Resource.Id.editDepth);
			_editQuantity = FindViewById<TextInputEditText>(Resource.Id.editQuantity);

			// SetFilters replaces any filters declared in the layout.
			_editQuantity.SetFilters(new IInputFilter[] { new NumericFilter("0000000.#") }); // Max no. Quantity: 9999999

			// Each filter keeps a reference to this view so it can compute the product from the
			// proposed value and the other fields' current text.
			_editLength.SetFilters(new IInputFilter[] { new QuantityPartFilter(this, QuantityPartFilter.Field.Length) });
			_editWidth.SetFilters(new IInputFilter[] { new QuantityPartFilter(this, QuantityPartFilter.Field.Width) });
			_editDepth.SetFilters(new IInputFilter[] { new QuantityPartFilter(this, QuantityPartFilter.Field.Depth) });

			// These forwarding handlers stay attached whatever ShouldCalculateQuantity is set to.
			_editLength.TextChanged += EditLength_TextChanged;
			_editWidth.TextChanged += EditWidth_TextChanged;
			_editDepth.TextChanged += EditDepth_TextChanged;
			_editQuantity.TextChanged += EditQuantity_TextChanged;
		}

		void Edit_TextChanged(object sender, TextChangedEventArgs e)
		{
			// With no dimension shown, CalculateQuantity returns null and the quantity field is
			// cleared.
			CalculateAndSetQuantity();
		}

		void EditLength_TextChanged(object sender, TextChangedEventArgs e)
		{
			LengthValueChanged?.Invoke(this, new EventArgs());
		}

		void EditWidth_TextChanged(object sender, TextChangedEventArgs e)
		{
			WidthValueChanged?.Invoke(this, new EventArgs());
		}

		void EditDepth_TextChanged(object sender, TextChangedEventArgs e)
		{
			DepthValueChanged?.Invoke(this, new EventArgs());
		}

		void EditQuantity_TextChanged(object sender, TextChangedEventArgs e)
		{
			QuantityValueChanged?.Invoke(this, new EventArgs());
		}

		void SetTitles()
		{
			_tilLength.Hint = "Length";
			_tilWidth.Hint = "Width";
			_tilDepth.Hint = "Depth";
			// Example: title "Quantity" and unit "kg" give "Quantity (kg) "; with no unit the
			// result is "Quantity " with its trailing space.
			_tilQuantity.Hint = QuantityTitle + (string.IsNullOrEmpty(_unitName) ? "" : " (" + _unitName + ")") + " ";
		}

		public void CheckVisibleUnits()
		{
			List<bool> showBools = new List<bool>() { ShowLength, ShowWidth, ShowDepth };
			// With exactly one dimension on, no dimension fields show and the quantity field is
			// entered directly; CalculateQuantity still multiplies that one dimension.
			if (showBools.Count(b => b == true) == 1)
			{
				_tilWidth.Visibility = _tilDepth.Visibility = _tilLength.Visibility = Android.Views.ViewStates.Gone;
				return;
			}

			// With zero, two or three flags on, each field follows its own flag, so zero flags
			// hide all three.
			_tilLength.Visibility = _showLength ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
			_tilWidth.Visibility = _showWidth ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
			_tilDepth.Visibility = _showDepth ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
		}

		void CalculateAndSetQuantity()
		{
			QuantityValue = CalculateQuantity();
		}

		/// <summary>
		/// Passed values override field text; a shown dimension that is empty or unparsable counts
		/// as 1. Example: length 2, width empty, depth 3 gives 6. Returns null when no dimension is
		/// shown.
		/// </summary>
		public decimal? CalculateQuantity(decimal? length = null, decimal? width = null, decimal? depth = null)
		{
			decimal? value = null;
			if (ShowLength)
			{
				// The first shown dimension starts the product and each later one multiplies into
				// it; an argument passed for a hidden dimension is ignored.
				value = value != null ? (length ?? LengthValue ?? 1) * value : (length ?? LengthValue ?? 1);
			}

			if (ShowWidth)
			{
				value = value != null ? (width ?? WidthValue ?? 1) * value : (width ?? WidthValue ?? 1);
			}

			if (ShowDepth)
			{
				value = value != null ? (depth ?? DepthValue ?? 1) * value : (depth ?? DepthValue ?? 1);
			}

			return value;
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribes both the calculation handler and the forwarding handlers from the edit
			// texts.
			base.Dispose(disposing);
			if (disposing)
			{
				_editLength.TextChanged -= Edit_TextChanged;
				_editWidth.TextChanged -= Edit_TextChanged;
				_editDepth.TextChanged -= Edit_TextChanged;

				_editLength.TextChanged -= EditLength_TextChanged;
				_editWidth.TextChanged -= EditWidth_TextChanged;
				_editDepth.TextChanged -= EditDepth_TextChanged;
				_editQuantity.TextChanged -= EditQuantity_TextChanged;
			}
		}

		private class QuantityPartFilter : Java.Lang.Object, IInputFilter
		{
			/// <summary>
			/// Selects which CalculateQuantity argument receives the proposed value.
			/// </summary>
			readonly Field _field;
			readonly EditQuantity _editQuantity;

			public QuantityPartFilter(EditQuantity editQuantity, Field field)
			{
				_editQuantity = editQuantity;
				_field = field;
			}
			/// <summary>
			/// Builds the text as it would be after the edit and rejects it by returning the
			/// replaced span unchanged.
			/// </summary>
			public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, Android.Text.ISpanned dest, int dstart, int dend)
			{
				const int maxValue = 9999999;
				// Starts from the field's current text. Example: dest "12", dstart 1, dend 1 and
				// source "5" give "152".
				StringBuilder builder = new StringBuilder(dest);
				if (source.IsNullOrEmpty())
				{
					// An empty source is a deletion, so the replaced span is simply removed.
					builder.Replace(dstart, dend, "");
				}
				else
				{
					builder.Replace(dstart, dend, source.SubSequence(start, end).ToString());
				}
				var proposedText = builder.ToString();

				// Allows up to 7 integer digits and 3 decimals, the width of maxValue.
				if (!proposedText.IsNumericFormat(false, maxValue.ToString().Length, 3)) return new Java.Lang.String(dest.SubSequence(dstart, dend));
				// Text that reaches this point empty or blank is accepted, as when the field is
				// cleared.
				if (string.IsNullOrWhiteSpace(proposedText)) return null;

				// Parsed with the current culture, as the value properties are.
				var proposedValue = decimal.Parse(proposedText);
				// The product uses the proposed value for this field and the current text for the
				// others, so one edit cannot push the quantity over the cap. Example: width 1000
				// and depth 100 make a length of 100 give 10000000, which is rejected.
				var quantity = _editQuantity.CalculateQuantity(
										length: _field == Field.Length ? proposedValue : (decimal?)null,
										width: _field == Field.Width ? proposedValue : (decimal?)null,
										depth: _field == Field.Depth ? proposedValue : (decimal?)null);
				var maxQuantity = (decimal)maxValue;
				// Returning the replaced span keeps the old characters, so the edit has no effect.
				// A null product, with no dimension shown, compares false and is accepted.
				if (quantity > maxQuantity) return new Java.Lang.String(dest.SubSequence(dstart, dend));

				// Null tells Android to keep the source text as typed.
				return null;
			}

			/// <summary>
			/// One value for each dimension field, matching the three filters created in Setup.
			/// </summary>
			public enum Field { Length, Width, Depth }
		}
	}
}
