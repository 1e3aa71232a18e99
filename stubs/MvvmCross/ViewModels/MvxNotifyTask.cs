// Stand-in for MvvmCross's task wrapper that tells bindings when the task completes. A failure is
// written to standard error and kept in Task.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public sealed class MvxNotifyTask : INotifyPropertyChanged
    {
        private MvxNotifyTask(Task task)
        {
            Task = task;
        }

        public static MvxNotifyTask Create(Func<Task> function)
        {
            Task task;
            try
            {
                task = function();
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }
            var notifyTask = new MvxNotifyTask(task);
            notifyTask.WatchAsync();
            return notifyTask;
        }

        public Task Task { get; }

        public bool IsCompleted => Task.IsCompleted;

        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;

        public event PropertyChangedEventHandler PropertyChanged;

        private async void WatchAsync()
        {
            try
            {
                await Task;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            // Only these two property names are raised. MvvmCross's MvxNotifyTask also raises
            // Status, IsNotCompleted and its fault or cancellation properties.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
        }
    }
}
