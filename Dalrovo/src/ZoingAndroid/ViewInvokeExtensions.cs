using System;

using Android.Views;

namespace Dalrovo.ZoingAndroid
{
    public static class ViewInvokeExtensions
    {
        /// <summary>
        /// Runs the action on the view's thread, the one that draws the frames, so a callback from
        /// any other thread can touch the view and the game.
        /// </summary>
        public static void Invoke(this View view, Action action)
        {
            view.Post(action);
        }
    }
}
