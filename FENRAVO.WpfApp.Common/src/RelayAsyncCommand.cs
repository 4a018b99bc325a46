using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    ///     异步命令
    /// </summary>
    public class RelayAsyncCommand : RelayCommand
    {
        /// <summary>
        /// 开始事件
        /// </summary>
        public event EventHandler Started;
        /// <summary>
        /// 结束事件
        /// </summary>
        public event EventHandler Ended;

        /// <summary>
        ///     是否正在执行中
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayAsyncCommand"/> class.
        /// </summary>
        /// <param name="execute">委托执行的函数</param>
        /// <param name="canExecute">是否能执行</param>
        public RelayAsyncCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayAsyncCommand"/> class.
        /// </summary>
        /// <param name="execute">委托执行的函数</param>
        public RelayAsyncCommand(Action<object> execute)
            : base(execute)
        {
        }

        /// <summary>
        /// 是否能执行
        /// </summary>
        /// <param name="parameter">参数</param>
        /// <returns>布尔值</returns>
        public override bool CanExecute(object parameter)
        {
            // Disables the command while a run is in flight, which blocks overlapping runs of the
            // same instance.
            return base.CanExecute(parameter) && !IsExecuting;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="parameter">参数</param>
        public override void Execute(object parameter)
        {
            try
            {
                // Set before the work starts so CanExecute already reports false during Started
                // handlers.
                IsExecuting = true;
                Started?.Invoke(this, EventArgs.Empty);
                // The body runs on a pool thread; the continuation is marshalled back to the
                // caller's synchronization context so Ended and the IsExecuting reset happen on
                // that thread. It runs whether the task faulted or not, and an exception from the
                // body is passed to Ended as the Error of RunWorkerCompletedEventArgs.
                Task.Run(() => { base.Execute(parameter); })
                    .ContinueWith(t => { OnRunWorkerCompleted(t.IsFaulted ? new RunWorkerCompletedEventArgs(null, t.Exception.GetBaseException(), false) : EventArgs.Empty); },
                        TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception err) { OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(null, err, true)); }
        }

        /// <summary>
        /// 当运行完毕
        /// </summary>
        /// <param name="e">事件参数</param>
        private void OnRunWorkerCompleted(EventArgs e)
        {
            IsExecuting = false;
            // Bound controls query CanExecute again now, not at the next input.
            CommandManager.InvalidateRequerySuggested();
            Ended?.Invoke(this, e);
        }
    }
}
