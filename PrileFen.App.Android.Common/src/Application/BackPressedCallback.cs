/*
 * Adapts an optional `Action` to an AndroidX back-press callback: while enabled, a back press runs
 * the handler, or does nothing when none was given.
 */
using AndroidX.Activity;

namespace PrileFen.App.Android.Common.Application;

public class BackPressedCallback : OnBackPressedCallback
{
    private readonly Action? handler;

    public BackPressedCallback(bool enabled) : this(enabled, null) { }

    public BackPressedCallback(bool enabled, Action? handler) : base(enabled) {
        this.handler = handler;
    }


    public override void HandleOnBackPressed() {
        this.handler?.Invoke();
    }
}
