/*
 * Tailors the base manager to one camera setup. It uses zoom-only scaling and, after base
 * initialization, bilinear interpolation with image-difference calculation turned off on the
 * provider. It requests RGB output whatever the input type or size.
 */
using LiveVideoProvider;
using System.Drawing;

namespace LiveVideoProviderManager
{
    public class LiveVideoProviderManagerCamEasy : LiveVideoProviderManager
    {
        protected override LiveVideoProvider.LiveVideoProvider.ZoomStrategy ZoomStrategy => LiveVideoProvider.LiveVideoProvider.ZoomStrategy.ZoomOnly;

        public LiveVideoProviderManagerCamEasy(bool useWriteableBitmap)
            : base(useWriteableBitmap, -1, null)
        {
        }

        public override void Init()
        {
            base.Init();

            _iLiveVideoProvider.SelectedInterpolationMode = "Bilinear";
            _iLiveVideoProvider.CalculateImageDiff = false;
        }

        protected override bool SetOutputFormat(SourceType inputSourceType, Size inputSize)
        {
            // The input type and size are never inspected, so this always reports a match.
            var videoSizeMatches = true;
            _iLiveVideoProvider.OutputFormat = OutputFormat.RGB;

            return videoSizeMatches;
        }
    }
}
