// Kernels of ClooExecutorChained (embedded as OpenCLNET.SourceChained.cl).
// The chain: input (I420, NV12, YUY2 or UYVY) -> planar I420 -> [weave fields] -> [deinterlace]
// -> rotate/zoom/offset/lens correction into full-size Y, U and V planes of the output (4:4:4)
// -> [sharpen Y] -> BGRA (alpha 255); next to it the 8x8 tile differences of Y to the previous frame.
// YCbCr is full range as in JFIF. Widths and heights are taken from the global work size where the
// executor passes none (the work size is width / 8 etc., see EnqueueProcessing).

#define BLACK_Y 0
#define BLACK_C 128

// ---------------------------------------------------------------------------------------------
// colour conversion to I420; global size (width / 8, height / 8)

__kernel void ColorConvertNV12ToI4208x8(__global const uchar* src, __global uchar* dst)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const int w = get_global_size(0) * 8;
    const int h = get_global_size(1) * 8;

    for (int y = 0; y < 8; y++)
    {
        const int row = (by * 8 + y) * w + bx * 8;
        for (int x = 0; x < 8; x++)
        {
            dst[row + x] = src[row + x];
        }
    }

    const int cw = w / 2;
    const int ch = h / 2;
    __global const uchar* uv = src + w * h;
    __global uchar* u = dst + w * h;
    __global uchar* v = u + cw * ch;

    for (int y = 0; y < 4; y++)
    {
        const int cy = by * 4 + y;
        for (int x = 0; x < 4; x++)
        {
            const int cx = bx * 4 + x;
            u[cy * cw + cx] = uv[cy * w + 2 * cx];
            v[cy * cw + cx] = uv[cy * w + 2 * cx + 1];
        }
    }
}

// colorSpace is OpenCLNET.ColorSpace: 1 = YUY2 (Y0 U Y1 V), 2 = UYVY (U Y0 V Y1)
__kernel void ColorConvertYUV422PackedToYUV420Planar8x8(__global const uchar* src, int colorSpace, __global uchar* dst)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const int w = get_global_size(0) * 8;
    const int h = get_global_size(1) * 8;
    const int srcStride = w * 2;

    const int yOff = colorSpace == 2 ? 1 : 0;
    const int uOff = colorSpace == 2 ? 0 : 1;
    const int vOff = colorSpace == 2 ? 2 : 3;

    for (int y = 0; y < 8; y++)
    {
        const int py = by * 8 + y;
        for (int x = 0; x < 8; x++)
        {
            const int px = bx * 8 + x;
            dst[py * w + px] = src[py * srcStride + px * 2 + yOff];
        }
    }

    const int cw = w / 2;
    const int ch = h / 2;
    __global uchar* u = dst + w * h;
    __global uchar* v = u + cw * ch;

    for (int y = 0; y < 4; y++)
    {
        const int cy = by * 4 + y;
        __global const uchar* row0 = src + (cy * 2) * srcStride;
        __global const uchar* row1 = row0 + srcStride;
        for (int x = 0; x < 4; x++)
        {
            const int cx = bx * 4 + x;
            u[cy * cw + cx] = (uchar)((row0[cx * 4 + uOff] + row1[cx * 4 + uOff] + 1) / 2);
            v[cy * cw + cx] = (uchar)((row0[cx * 4 + vOff] + row1[cx * 4 + vOff] + 1) / 2);
        }
    }
}

// ---------------------------------------------------------------------------------------------
// fields: the two fields of an interlaced frame lie one above the other (upper half, lower half);
// weaving interleaves them line by line. global size (width / 16, height / 2)

__kernel void WeaveFieldsPlanarYuv420_16x2(__global const uchar* src, uchar topFieldFirst, __global uchar* dst)
{
    const int gx = get_global_id(0);
    const int gy = get_global_id(1);
    const int w = get_global_size(0) * 16;
    const int h = get_global_size(1) * 2;
    const int fieldHeight = h / 2;

    const int first = topFieldFirst ? gy : gy + fieldHeight;
    const int second = topFieldFirst ? gy + fieldHeight : gy;

    for (int x = 0; x < 16; x++)
    {
        const int px = gx * 16 + x;
        dst[(2 * gy) * w + px] = src[first * w + px];
        dst[(2 * gy + 1) * w + px] = src[second * w + px];
    }

    const int cw = w / 2;
    const int ch = h / 2;
    const int chalf = ch / 2;
    if (gy < chalf)
    {
        const int cfirst = topFieldFirst ? gy : gy + chalf;
        const int csecond = topFieldFirst ? gy + chalf : gy;
        for (int plane = 0; plane < 2; plane++)
        {
            __global const uchar* s = src + w * h + plane * cw * ch;
            __global uchar* d = dst + w * h + plane * cw * ch;
            for (int x = 0; x < 8; x++)
            {
                const int cx = gx * 8 + x;
                d[(2 * gy) * cw + cx] = s[cfirst * cw + cx];
                d[(2 * gy + 1) * cw + cx] = s[csecond * cw + cx];
            }
        }
    }
}

// every line is blended with the line below it (the last line stays); global size (width / 16)
__kernel void DeinterlaceBlendPlanarYuv420_16(__global const uchar* src, __global uchar* dst, int height)
{
    const int gx = get_global_id(0);
    const int w = get_global_size(0) * 16;

    for (int y = 0; y < height; y++)
    {
        const int next = min(y + 1, height - 1);
        for (int x = 0; x < 16; x++)
        {
            const int px = gx * 16 + x;
            dst[y * w + px] = (uchar)((src[y * w + px] + src[next * w + px] + 1) / 2);
        }
    }

    const int cw = w / 2;
    const int ch = height / 2;
    for (int plane = 0; plane < 2; plane++)
    {
        __global const uchar* s = src + w * height + plane * cw * ch;
        __global uchar* d = dst + w * height + plane * cw * ch;
        for (int y = 0; y < ch; y++)
        {
            const int next = min(y + 1, ch - 1);
            for (int x = 0; x < 8; x++)
            {
                const int cx = gx * 8 + x;
                d[y * cw + cx] = (uchar)((s[y * cw + cx] + s[next * cw + cx] + 1) / 2);
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------
// geometry: each output pixel is looked up in the I420 input. The output centre maps to the input
// centre moved by (offsetX, offsetY) input pixels; the output is divided by the zoom and turned by
// `angle` (radians, positive turns the picture clockwise on screen). The lens correction is radial
// around the input centre moved by the lens offset, with the radius normalised to half the input
// width: r' = r * (1 + k1 r^2 + k2 r^4 + k3 r^6). Positions outside the input give black.
// global size (outputWidth / 8, outputHeight / 8)

inline float2 SourcePosition(int ox, int oy, int outW, int outH, int inW, int inH,
                             float angle, float zoomX, float zoomY, float offsetX, float offsetY,
                             float k1, float k2, float k3, float lensOffsetX, float lensOffsetY)
{
    const float dx = (ox + 0.5f - outW * 0.5f) / zoomX;
    const float dy = (oy + 0.5f - outH * 0.5f) / zoomY;
    const float c = cos(angle);
    const float s = sin(angle);

    float sx = c * dx + s * dy + inW * 0.5f + offsetX;
    float sy = -s * dx + c * dy + inH * 0.5f + offsetY;

    const float cx = inW * 0.5f + lensOffsetX;
    const float cy = inH * 0.5f + lensOffsetY;
    const float norm = inW * 0.5f;
    const float nx = (sx - cx) / norm;
    const float ny = (sy - cy) / norm;
    const float r2 = nx * nx + ny * ny;
    const float f = 1.0f + k1 * r2 + k2 * r2 * r2 + k3 * r2 * r2 * r2;

    // pixel centres lie at integer positions from here on
    return (float2)(cx + nx * f * norm - 0.5f, cy + ny * f * norm - 0.5f);
}

inline int Inside(float2 p, int w, int h)
{
    return p.x >= -0.5f && p.y >= -0.5f && p.x <= w - 0.5f && p.y <= h - 0.5f;
}

inline uchar SampleNearest(__global const uchar* plane, int w, int h, float2 p)
{
    const int x = clamp((int)floor(p.x + 0.5f), 0, w - 1);
    const int y = clamp((int)floor(p.y + 0.5f), 0, h - 1);
    return plane[y * w + x];
}

inline uchar SampleBilinear(__global const uchar* plane, int w, int h, float2 p)
{
    const float fx = floor(p.x);
    const float fy = floor(p.y);
    const float ax = p.x - fx;
    const float ay = p.y - fy;
    const int x0 = clamp((int)fx, 0, w - 1);
    const int y0 = clamp((int)fy, 0, h - 1);
    const int x1 = clamp((int)fx + 1, 0, w - 1);
    const int y1 = clamp((int)fy + 1, 0, h - 1);
    const float top = plane[y0 * w + x0] * (1.0f - ax) + plane[y0 * w + x1] * ax;
    const float bottom = plane[y1 * w + x0] * (1.0f - ax) + plane[y1 * w + x1] * ax;
    return (uchar)clamp(top * (1.0f - ay) + bottom * ay + 0.5f, 0.0f, 255.0f);
}

inline float2 ChromaPosition(float2 p)
{
    return (float2)((p.x + 0.5f) * 0.5f - 0.5f, (p.y + 0.5f) * 0.5f - 0.5f);
}

// the two geometry kernels differ only in how the planes are sampled
inline uchar Sample(__global const uchar* plane, int w, int h, float2 p, int bilinear)
{
    return bilinear ? SampleBilinear(plane, w, h, p) : SampleNearest(plane, w, h, p);
}

inline void Translate8x8(__global const uchar* src, int inputWidth, int inputHeight,
                         __global uchar* dstY, __global uchar* dstU, __global uchar* dstV,
                         float angle, float zoomX, float zoomY, float offsetX, float offsetY,
                         float k1, float k2, float k3, float lensOffsetX, float lensOffsetY, int bilinear)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const int outW = get_global_size(0) * 8;
    const int outH = get_global_size(1) * 8;
    const int cw = inputWidth / 2;
    const int ch = inputHeight / 2;
    __global const uchar* srcU = src + inputWidth * inputHeight;
    __global const uchar* srcV = srcU + cw * ch;

    for (int y = 0; y < 8; y++)
    {
        const int oy = by * 8 + y;
        for (int x = 0; x < 8; x++)
        {
            const int ox = bx * 8 + x;
            const int o = oy * outW + ox;
            const float2 p = SourcePosition(ox, oy, outW, outH, inputWidth, inputHeight, angle, zoomX, zoomY, offsetX, offsetY, k1, k2, k3, lensOffsetX, lensOffsetY);
            if (Inside(p, inputWidth, inputHeight))
            {
                const float2 c = ChromaPosition(p);
                dstY[o] = Sample(src, inputWidth, inputHeight, p, bilinear);
                dstU[o] = Sample(srcU, cw, ch, c, bilinear);
                dstV[o] = Sample(srcV, cw, ch, c, bilinear);
            }
            else
            {
                dstY[o] = BLACK_Y;
                dstU[o] = BLACK_C;
                dstV[o] = BLACK_C;
            }
        }
    }
}

__kernel void InterpolateNearestNeighborTranslate8x8(__global const uchar* src, int inputWidth, int inputHeight,
                                                     __global uchar* dstY, __global uchar* dstU, __global uchar* dstV,
                                                     float angle, float zoomX, float zoomY, float offsetX, float offsetY,
                                                     float k1, float k2, float k3, float lensOffsetX, float lensOffsetY)
{
    Translate8x8(src, inputWidth, inputHeight, dstY, dstU, dstV, angle, zoomX, zoomY, offsetX, offsetY, k1, k2, k3, lensOffsetX, lensOffsetY, 0);
}

__kernel void InterpolateBilinearTranslate8x8(__global const uchar* src, int inputWidth, int inputHeight,
                                              __global uchar* dstY, __global uchar* dstU, __global uchar* dstV,
                                              float angle, float zoomX, float zoomY, float offsetX, float offsetY,
                                              float k1, float k2, float k3, float lensOffsetX, float lensOffsetY)
{
    Translate8x8(src, inputWidth, inputHeight, dstY, dstU, dstV, angle, zoomX, zoomY, offsetX, offsetY, k1, k2, k3, lensOffsetX, lensOffsetY, 1);
}

// input and output have the same size: copy Y, repeat each chroma sample 2x2
__kernel void NoInterpolation8x8(__global const uchar* src, int inputWidth, int inputHeight,
                                 __global uchar* dstY, __global uchar* dstU, __global uchar* dstV)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const int cw = inputWidth / 2;
    const int ch = inputHeight / 2;
    __global const uchar* srcU = src + inputWidth * inputHeight;
    __global const uchar* srcV = srcU + cw * ch;

    for (int y = 0; y < 8; y++)
    {
        const int py = by * 8 + y;
        for (int x = 0; x < 8; x++)
        {
            const int px = bx * 8 + x;
            const int o = py * inputWidth + px;
            const int c = min(py / 2, ch - 1) * cw + min(px / 2, cw - 1);
            dstY[o] = src[o];
            dstU[o] = srcU[c];
            dstV[o] = srcV[c];
        }
    }
}

// ---------------------------------------------------------------------------------------------
// sharpening of Y in place, per 8x8 block: Laplacian weighted with strength / 20 (10 -> 0.5).
// Only pixels of the block itself are read, so work items never read what another one writes;
// at the block border the missing neighbour is the pixel itself. global size (width / 8, height / 8)

__kernel void SharpenChained(__global uchar* y, int width, float strength)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const float amount = strength / 20.0f;

    uchar block[8][8];
    for (int j = 0; j < 8; j++)
    {
        for (int i = 0; i < 8; i++)
        {
            block[j][i] = y[(by * 8 + j) * width + bx * 8 + i];
        }
    }

    for (int j = 0; j < 8; j++)
    {
        for (int i = 0; i < 8; i++)
        {
            const float c = block[j][i];
            const float n = block[max(j - 1, 0)][i];
            const float s = block[min(j + 1, 7)][i];
            const float w = block[j][max(i - 1, 0)];
            const float e = block[j][min(i + 1, 7)];
            const float v = c + amount * (4.0f * c - n - s - w - e);
            y[(by * 8 + j) * width + bx * 8 + i] = (uchar)clamp(v + 0.5f, 0.0f, 255.0f);
        }
    }
}

// ---------------------------------------------------------------------------------------------
// 4:4:4 planes to BGRA, 16 pixels per work item; global size (width * height / 16)

__kernel void ColorConvertYuvToBgra16(__global const uchar* srcY, __global const uchar* srcU, __global const uchar* srcV, __global uchar* dst)
{
    const int g = get_global_id(0);
    for (int i = 0; i < 16; i++)
    {
        const int p = g * 16 + i;
        const float yy = srcY[p];
        const float u = srcU[p] - 128.0f;
        const float v = srcV[p] - 128.0f;
        const float r = yy + 1.402f * v;
        const float gg = yy - 0.344136f * u - 0.714136f * v;
        const float b = yy + 1.772f * u;
        dst[p * 4] = (uchar)clamp(b + 0.5f, 0.0f, 255.0f);
        dst[p * 4 + 1] = (uchar)clamp(gg + 0.5f, 0.0f, 255.0f);
        dst[p * 4 + 2] = (uchar)clamp(r + 0.5f, 0.0f, 255.0f);
        dst[p * 4 + 3] = 255;
    }
}

// ---------------------------------------------------------------------------------------------
// per 8x8 tile: sum of the absolute Y differences to the previous frame that exceed `threshold`
// (sensor noise); one float per tile, row by row. global size (width / 8, height / 8)

__kernel void CalculateDifference8x8(__global const uchar* previousY, __global const uchar* currentY, __global float* tileDiffs, int threshold)
{
    const int bx = get_global_id(0);
    const int by = get_global_id(1);
    const int tilesX = get_global_size(0);
    const int w = tilesX * 8;

    float sum = 0.0f;
    for (int j = 0; j < 8; j++)
    {
        for (int i = 0; i < 8; i++)
        {
            const int p = (by * 8 + j) * w + bx * 8 + i;
            const int d = abs((int)currentY[p] - (int)previousY[p]);
            if (d > threshold)
            {
                sum += d;
            }
        }
    }

    tileDiffs[by * tilesX + bx] = sum;
}
