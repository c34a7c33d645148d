/*
 * Wraps delegates as an ICommand for bindings. Both parameterless overloads adapt their delegates
 * to the object-parameter form and ignore the parameter, and a null canExecute makes the command
 * always executable.
 */
using System;
using System.Windows.Input;

namespace MotorAutoSetup.Common
{
    /// <summary>
    /// 処理を委譲するコマンド
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        private readonly Func<object, bool> canExecute;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DelegateCommand(Action execute) : this(o => execute())
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Raised only by RaiseCanExecuteChanged, so the owner must call it whenever state read by
        /// canExecute changes; otherwise bound controls keep their old enabled state.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// 実行可否の変更を通知する
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
