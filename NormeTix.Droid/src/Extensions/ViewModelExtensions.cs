using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace NormeTix.Droid.Extensions
{
	public static class ViewModelExtensions
	{
		/// <summary>
		/// Runs the action once the view model's InitializeTask has finished, at once when it already
		/// has or when there is none. With onlyIfSuccessful, a failed initialization skips the action.
		/// </summary>
		public static async void RunOnInitializeTaskCompleted(this IMvxViewModel viewModel, Action action, bool onlyIfSuccessful = false)
		{
			var task = viewModel.InitializeTask?.Task;
			if (task != null)
				await Task.WhenAny(task); // waits without rethrowing a failure

			if (!onlyIfSuccessful || task == null || task.Status == TaskStatus.RanToCompletion)
				action();
		}

		/// <summary>
		/// A handler that runs the action each time the named property is set; the caller adds and
		/// removes it with the view's other handlers.
		/// </summary>
		public static IHandler RunOnPropertySetWithHandler(this INotifyPropertyChanged viewModel, Action action, string propertyName)
		{
			return new Handler<PropertyChangedEventHandler>((sender, e) => { if (e.PropertyName == propertyName) action(); },
				handler => viewModel.PropertyChanged += handler, handler => viewModel.PropertyChanged -= handler);
		}
	}
}
