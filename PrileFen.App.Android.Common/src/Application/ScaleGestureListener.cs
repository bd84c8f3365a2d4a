using System;
using Android.Views;

namespace PrileFen.App.Android.Common.Application
{
    public class ScaleGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        private double scaleFactor;

        public Action<double> ScaleHandler { get; set; }

        public override bool OnScaleBegin(ScaleGestureDetector detector)
        {
            // Returning true is what lets the detector go on to deliver OnScale and OnScaleEnd.
            scaleFactor = 1.0;
            return true;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            // Each step's factor is multiplied into a running product, so the caller gets the
            // scale change of the whole gesture.
            scaleFactor *= detector.ScaleFactor;
            return true;
        }

        public override void OnScaleEnd(ScaleGestureDetector detector)
        {
            ScaleHandler?.Invoke(scaleFactor);
        }
    }
}
