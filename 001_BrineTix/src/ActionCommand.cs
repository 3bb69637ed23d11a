/*
 * Wraps a parameterless delegate as an ICommand that can always execute. CanExecuteChanged accepts
 * handlers but never stores them, so the command never asks for a requery.
 */
using System;
using System.Windows.Input;

namespace BrineTix
{
    public class ActionCommand : ICommand
    {
        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add{}
            remove{}
        }

        public void Execute(object parameter)
        {
            _action();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
