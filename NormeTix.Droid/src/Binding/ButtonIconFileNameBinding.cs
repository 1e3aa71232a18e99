/*
 * Shows a drawable as a MaterialButton's icon, chosen by resource name. The bound string is looked
 * up among the drawables of the app's own package, and the button's Icon is set to that drawable
 * or cleared. The binding runs one-way, from view model to button.
 */
using System;
using Android.App;
using Google.Android.Material.Button;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ButtonIconFileNameBinding : MvxConvertingTargetBinding
    {
        protected MaterialButton Button => Target as MaterialButton;

        /// <summary>
        /// A null button is logged as an error, but construction still goes ahead.
        /// </summary>
        public ButtonIconFileNameBinding(MaterialButton button) : base(button)
        {
            if (button == null)
            {
                MvxBindingLog.Error("Error - MaterialButton is null in ButtonIconFileNameBinding");
            }
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public override Type TargetType => typeof(string);

        /// <summary>
        /// A null, empty or non-string value also gives a resource id of 0, so it clears the icon
        /// too.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
            // Get matching resource by name
            var context = Application.Context;
            // GetIdentifier returns 0 when no drawable has that name, in which case the icon is
            // cleared.
            var resourceId = string.IsNullOrEmpty(value as string) ? 0 : context.Resources.GetIdentifier((value as string), "drawable", context.PackageName);
            ((MaterialButton)target).Icon = resourceId == 0 ? null : context.GetDrawable(resourceId);
        }
    }
}
