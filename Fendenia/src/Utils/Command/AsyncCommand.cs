using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Fendenia.Utils.Command
{
    /// <summary>
    /// ICommand running an async method that takes the command parameter, converted to T.
    /// CanExecute is asked to the given predicate; callers refresh it with RaiseCanExecuteChanged
    /// when the state it reads changes.
    /// </summary>
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> execute;
        private readonly Func<object, bool> canExecute;
        private readonly Action<Exception> onException;
        private readonly bool continueOnCapturedContext;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null,
            Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            T value = parameter is T t ? t : default(T);
            execute(value).SafeFireAndForget(continueOnCapturedContext, onException);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// AsyncCommand whose method takes no parameter.
    /// </summary>
    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null,
            Action<Exception> onException = null, bool continueOnCapturedContext = false)
            : base(_ => execute(), canExecute, onException, continueOnCapturedContext)
        {
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the task without awaiting it; an exception goes to onException (and the log)
        /// instead of being lost. Returns the task that observes it.
        /// </summary>
        public static Task SafeFireAndForget(this Task task, bool continueOnCapturedContext = false, Action<Exception> onException = null)
        {
            return Observe(task, continueOnCapturedContext, onException);
        }

        private static async Task Observe(Task task, bool continueOnCapturedContext, Action<Exception> onException)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, "AsyncCommand", "SafeFireAndForget", ex.ToString());
                onException?.Invoke(ex);
            }
        }
    }
}
