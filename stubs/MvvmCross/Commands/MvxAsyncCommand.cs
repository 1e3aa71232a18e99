// Stand-in for MvvmCross's asynchronous commands. Unless concurrent executions are allowed, a command
// cannot execute again while it is running. Execute does not wait; a failure is written to standard error.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    public abstract class MvxAsyncCommandBase : IMvxCommand
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => (_allowConcurrentExecutions || _running == 0) && CanExecuteImpl(parameter);

        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsyncImpl(parameter);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        public void Execute() => Execute(null);

        /// <summary>
        /// Handlers are held strongly and run at once on the calling thread. MvvmCross's commands
        /// hold CanExecuteChanged handlers weakly by default.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract bool CanExecuteImpl(object parameter);

        protected abstract Task RunAsync(object parameter);

        protected async Task ExecuteAsyncImpl(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            Interlocked.Increment(ref _running);
            RaiseCanExecuteChanged();
            try
            {
                await RunAsync(parameter);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public Task ExecuteAsync(object parameter = null) => ExecuteAsyncImpl(parameter);

        protected override bool CanExecuteImpl(object parameter) => _canExecute?.Invoke() ?? true;

        protected override Task RunAsync(object parameter) => _execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public Task ExecuteAsync(T parameter) => ExecuteAsyncImpl(parameter);

        protected override bool CanExecuteImpl(object parameter) => _canExecute?.Invoke((T)parameter) ?? true;

        protected override Task RunAsync(object parameter) => _execute((T)parameter);
    }
}
