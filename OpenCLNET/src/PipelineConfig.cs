/*
 * Value type bundling the per-frame settings passed to the RotateYuv420 overloads: input format
 * and size, field weaving and deinterlacing, rotation in degrees, output size and interpolation,
 * sharpening, zoom and offset, and three lens coefficients with lens offsets.
 */
namespace OpenCLNET
{
    public struct PipelineConfig
    {
        public ColorSpace ColorSpace;
        public int InputWidth;
        public int InputHeight;
        public WeaveFieldMode WeaveFieldMode;
        public DeinterlaceMode DeinterlaceMode;
        public float RotationInDegree;
        public int OutputWidth;
        public int OutputHeight;
        public InterpolationMode InterpolationMode;
        public float SharpenStrength;
        public float ZoomX;
        public float ZoomY;
        public float OffsetX;
        public float OffsetY;
        public float LensCoefficient1;
        public float LensCoefficient2;
        public float LensCoefficient3;
        public float LensOffsetX;
        public float LensOffsetY;
    }
}
