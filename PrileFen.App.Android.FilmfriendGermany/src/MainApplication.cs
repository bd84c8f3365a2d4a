/*
 * Registers the Android application class, adding nothing beyond passing its native handle to
 * AndroidApplication.
 */
using System;

using Android.App;
using Android.Runtime;

using PrileFen.App.Android.Common.Application;

namespace PrileFen.App.Android.FilmfriendGermany;

[Application]
public class MainApplication : AndroidApplication
{
    /// <summary>
    /// The Android runtime uses this constructor to wrap the existing Java object; both arguments
    /// pass through unchanged.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
    {
    }
}
