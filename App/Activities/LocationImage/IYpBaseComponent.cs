using System;
using Android.App;
using Android.Content;

namespace App.Activities.LocationImage
{
    /// <summary>
    /// Marker of the views that show a component of a process screen (the Yp* views).
    /// </summary>
    public interface IYpBaseComponent
    {
    }

    /// <summary>
    /// A component's TextAlignment.
    /// </summary>
    public enum Anchor
    {
        /// <summary>
        /// Compared as ints with TextAlignment, so the values must match the stored ones.
        /// </summary>
        Left = 0,
        Right = 1,
        Center = 2
    }

    /// <summary>
    /// A component's Orientation: where it points (Up draws unrotated).
    /// </summary>
    public enum YPValveSectionOrientations
    {
        /// <summary>
        /// Compared as ints with Orientation. YpPump turns Right by 90°, Down by 180° and Left by
        /// 270°.
        /// </summary>
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// Runs the action on the UI thread of the context's activity (at once when the context is no activity).
        /// </summary>
        public static void EvaluateContext(this Context context, Action action)
        {
            var activity = context as Activity;
            if (activity != null)
                activity.RunOnUiThread(action);
            else
                action();
        }
    }
}
