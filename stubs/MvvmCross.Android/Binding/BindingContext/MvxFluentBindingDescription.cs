// Stands in for MvvmCross's Android platform: one binding made in code, from a view model property to
// a view, one way. A command bound with no target property runs on the view's Click; any other value goes to
// the target binding registered for the property (else the view property of that name), now and on
// each change of the source property. Converters named in WithConversion are not looked up: the
// target binding gets the value as it is.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Android.Views;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxApplicableTo where TTarget : class
    {
        private readonly TTarget _target;
        private string _targetName;
        private string _sourceName;
        private Func<TSource, object> _source;
        private object _commandParameter;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            _targetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty) => For(MemberName(targetProperty));

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            _sourceName = MemberName(sourceProperty);
            _source = sourceProperty.Compile();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName) => this;

        public MvxFluentBindingDescription<TTarget, TSource> CommandParameter(object parameter)
        {
            _commandParameter = parameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => this;

        public void ApplyTo(object source)
        {
            if (!(source is TSource typedSource) || _source == null)
                return;
            if (_targetName == null && _target is View view)
            {
                view.Click += (sender, e) =>
                {
                    if (_source(typedSource) is ICommand command && command.CanExecute(_commandParameter))
                        command.Execute(_commandParameter);
                };
                return;
            }
            if (_targetName == null || !Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry)
                || !registry.TryCreateBinding(_target, _targetName, out var binding))
            {
                MvxBindingLog.Error($"no binding for {typeof(TTarget).Name}.{_targetName}");
                return;
            }
            binding.SetValue(_source(typedSource));
            if (source is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourceName)
                        binding.SetValue(_source(typedSource));
                };
        }

        private static string MemberName(LambdaExpression expression) =>
            ((expression.Body as MemberExpression) ?? (MemberExpression)((UnaryExpression)expression.Body).Operand).Member.Name;
    }
}
