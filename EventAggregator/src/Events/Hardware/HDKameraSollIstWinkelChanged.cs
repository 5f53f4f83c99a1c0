/*
 * Event data with nine float angle values in degrees: actual and target pairs, a second pair, two
 * shift components and an image rotation.
 */
namespace EventAggregator.Events.Hardware
{
    public class HDKameraSollIstWinkelChanged
    {
        public float IstKippWinkelGrad { get; set; }
        public float IstDrehWinkelGrad { get; set; }
        public float SollKippWinkelGrad { get; set; }
        public float SollDrehWinkelGrad { get; set; }
        public float BnoKippWinkelGrad { get; set; }
        public float BnoDrehWinkelGrad { get; set; }
        public float KameraShiftWinkelGradX { get; set; }
        public float KameraShiftWinkelGradY { get; set; }
        public float BildRotationGrad { get; set;  }
    }
}
