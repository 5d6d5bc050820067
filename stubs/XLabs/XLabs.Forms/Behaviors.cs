// Stand-in for XLabs.Forms: a gesture that hands the item it fired on to an action.
using System;

namespace XLabs.Forms.Behaviors
{
    /// <summary>
    /// What the gesture was; the app's actions read nothing from it.
    /// </summary>
    public class GestureResult
    {
    }

    public interface IGesture
    {
        void Execute(GestureResult result, object parameter);
    }

    public class RelayGesture<T> : IGesture
    {
        readonly Action<GestureResult, T> action;

        public RelayGesture(Action<GestureResult, T> action)
        {
            this.action = action;
        }

        public void Execute(GestureResult result, object parameter)
        {
            action(result, (T)parameter);
        }
    }
}
