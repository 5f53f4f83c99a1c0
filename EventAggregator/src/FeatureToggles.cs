/*
 * Process-wide switches. Only UseTransportStream can change at run time; it is backed by a static
 * field that starts as true. The other switches are fixed expression-bodied values, so changing
 * them requires changing the code.
 */
namespace EventAggregator
{
    public static class FeatureToggles
    {
        private static bool _useTransportStream = true;

        public static bool UseTransportStream
        {
            get => _useTransportStream;
            set => _useTransportStream = value;
        }


        public static bool VideoPlayerJumpToTransistionFramesOnVideoLoad => true;
        public static bool WriteRecordFrameNrInVideo => false;
        public static bool VideoPlayerShowFrameNr => false;

        public static bool WriteImageDiffIntoLiveVideo => false;
        public static bool WriteMotionDetectionInfoIntoLiveVideo => false;
          
    }
}
