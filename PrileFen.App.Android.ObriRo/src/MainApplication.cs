/*
 * Declares the app's Android application class, which adds nothing to the shared base class.
 */
using System;
using Android.App;
using Android.Runtime;
using PrileFen.App.Android.Common.Application;

namespace PrileFen.App.Android.ObriRo
{
    [Application]
    public class MainApplication : AndroidApplication
    {
        /// <summary>
        /// The Android runtime uses this handle constructor to wrap an existing Java-side instance.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }
    }
}
