// Kernel of Interpolator (embedded as OpenCLNET.Source.cl): one bilinear sample of an 8-bit plane at
// (posX, posY), pixel centres at integer positions, edges clamped. Run as a single task.
__kernel void BilinearInterpolation(__global const uchar* input, int width, int height, int stride,
                                    float posX, float posY, __global uchar* output)
{
    const float fx = floor(posX);
    const float fy = floor(posY);
    const float ax = posX - fx;
    const float ay = posY - fy;
    const int x0 = clamp((int)fx, 0, width - 1);
    const int y0 = clamp((int)fy, 0, height - 1);
    const int x1 = clamp((int)fx + 1, 0, width - 1);
    const int y1 = clamp((int)fy + 1, 0, height - 1);
    const float top = input[y0 * stride + x0] * (1.0f - ax) + input[y0 * stride + x1] * ax;
    const float bottom = input[y1 * stride + x0] * (1.0f - ax) + input[y1 * stride + x1] * ax;
    output[0] = (uchar)clamp(top * (1.0f - ay) + bottom * ay + 0.5f, 0.0f, 255.0f);
}
