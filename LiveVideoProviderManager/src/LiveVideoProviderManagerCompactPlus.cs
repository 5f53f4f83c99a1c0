/*
 * Tailors the base manager to another device. It uses zoom-only scaling and nearest-neighbour
 * interpolation, with image differencing switched off through the manager's own property. Output
 * is always RGB. Fixed on-screen-display offsets and position scale factors are supplied through
 * the overridden properties.
 */
namespace LiveVideoProviderManager
{
    public class LiveVideoProviderManagerCompactPlus : LiveVideoProviderManager
    {
        protected override LiveVideoProvider.LiveVideoProvider.ZoomStrategy ZoomStrategy => LiveVideoProvider.LiveVideoProvider.ZoomStrategy.ZoomOnly;

        protected override int OsdOffsetX => _osdOffsetX;

        /// <summary>
        /// Each offset is a fixed field value (0 horizontally, 90 vertically) returned unchanged by
        /// its property.
        /// </summary>
        private int _osdOffsetX = 0;

        protected override int OsdOffsetY => _osdOffsetY;

        private int _osdOffsetY = 90;

        protected override double OsdPosScaleX => _osdPosScaleX;

        private double _osdPosScaleX = 0.92;

        protected override double OsdPosScaleY => _osdPosScaleY;

        private double _osdPosScaleY = 1.0;

        public LiveVideoProviderManagerCompactPlus()
            : base(false, -1, null)
        {
        }

        public override void Init()
        {
            base.Init();

            _iLiveVideoProvider.SelectedInterpolationMode = "NearestNeighbor";
            // Unlike the CamEasy variant, this sets the manager's CalculateImageDiff rather than
            // the provider's property of that name.
            CalculateImageDiff = false;
        }

        protected override bool SetOutputFormat(LiveVideoProvider.SourceType inputSourceType, System.Drawing.Size inputSize)
        {
            // Always reports a size match, whatever input size arrives.
            var videoSizeMatches = true;
            _iLiveVideoProvider.OutputFormat = LiveVideoProvider.OutputFormat.RGB;

            return videoSizeMatches;
        }
    }
}
