// Stand-in for the AugmentedRealityPaint native library (colouring-page extraction for AR books).
// A marker keeps the page it last read from a camera picture. ARExtract lays the page
// (markerWidth x markerHeight, centred in the x-z plane) through matrix (projection * world to
// camera) onto the picture, which fills the screen and is cropped to it (screenRatio: the screen's
// aspect over the picture's; flip 1: row 0 is the picture's top, -1: its bottom), and reads the
// picture at each texel of a textureWidth x textureHeight page; it fails (non-zero) when no part of
// the page is in the picture. The page's match points are its texels seen in the picture.
// ARGenerate, when they are more than the matchPoints given, writes the page into texture (ARGB)
// and into colors (a 256x256 RGBA table) the mean colour of each region of the index map (the
// region of a texel is r + 256 g of its RGBA indexes pixel), and returns them; otherwise it writes
// nothing and returns 0. quality is not used. Reading runs at once, so a marker is never busy
// generating; it is ready to generate from ARExtract until ARGenerate. A blank page gives a blank
// colouring.
using System;
using System.Collections.Generic;

public static class AugmentedRealityPaint
{
    class Marker
    {
        // RGBA per texel, bottom row first; alpha 0 where the picture did not show the page.
        public byte[] page;
        public int width, height, matched;
    }

    static readonly Dictionary<ulong, Marker> markers = new Dictionary<ulong, Marker>();
    static ulong lastHandle;

    static Marker Find(UIntPtr marker)
    {
        Marker m;
        lock (markers) return markers.TryGetValue(marker.ToUInt64(), out m) ? m : null;
    }

    public static UIntPtr ARCreateMarker()
    {
        lock (markers)
        {
            markers[++lastHandle] = new Marker();
            return new UIntPtr(lastHandle);
        }
    }

    public static void ARFreeMarker(UIntPtr marker)
    {
        lock (markers) markers.Remove(marker.ToUInt64());
    }

    public static bool ARIsGenerating(UIntPtr marker)
    {
        return false;
    }

    public static bool ARIsReadyToGenerate(UIntPtr marker)
    {
        Marker m = Find(marker);
        if (m == null) return false;
        lock (m) return m.page != null;
    }

    public static int ARExtract(UIntPtr marker, int textureWidth, int textureHeight, byte[] imagePixels, int imageBpp, int imageOffset,
        int imageWidth, int imageHeight, int imageStride, float markerWidth, float markerHeight, float screenRatio, float flip,
        float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
        float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
    {
        Marker m = Find(marker);
        if (m == null || textureWidth <= 0 || textureHeight <= 0) return -1;
        var page = new byte[textureWidth * textureHeight * 4];
        int matched = 0;
        for (int ty = 0; ty < textureHeight; ty++)
            for (int tx = 0; tx < textureWidth; tx++)
            {
                float x = ((tx + 0.5f) / textureWidth - 0.5f) * markerWidth, z = ((ty + 0.5f) / textureHeight - 0.5f) * markerHeight;
                float w = m30 * x + m32 * z + m33;
                if (w <= 0) continue;
                // The screen point (-1..1), then the picture point (0..1) under it.
                float u = (m00 * x + m02 * z + m03) / w, v = (m10 * x + m12 * z + m13) / w;
                if (screenRatio > 1) v /= screenRatio;
                else u *= screenRatio;
                u = u * 0.5f + 0.5f;
                v = v * 0.5f + 0.5f;
                if (u < 0 || u >= 1 || v < 0 || v >= 1) continue;
                int row = (int)((flip > 0 ? 1 - v : v) * imageHeight);
                int p = imageOffset + Math.Min(row, imageHeight - 1) * imageStride + (int)(u * imageWidth) * imageBpp;
                int t = (ty * textureWidth + tx) * 4;
                page[t] = imagePixels[p];
                page[t + 1] = imagePixels[p + 1];
                page[t + 2] = imagePixels[p + 2];
                page[t + 3] = 255;
                matched++;
            }
        if (matched == 0) return -1;
        lock (m)
        {
            m.page = page;
            m.width = textureWidth;
            m.height = textureHeight;
            m.matched = matched;
        }
        return 0;
    }

    public static int ARGenerate(UIntPtr marker, int matchPoints, byte[] indexes, byte[] colors, byte[] texture, int textureWidth, int textureHeight, int quality)
    {
        Marker m = Find(marker);
        if (m == null) return 0;
        lock (m)
        {
            byte[] page = m.page;
            m.page = null;
            if (page == null || m.matched <= matchPoints || m.width != textureWidth || m.height != textureHeight) return 0;
            var sums = new Dictionary<int, long[]>();
            for (int t = 0; t < page.Length; t += 4)
            {
                if (page[t + 3] == 0) continue;
                texture[t] = 255;
                texture[t + 1] = page[t];
                texture[t + 2] = page[t + 1];
                texture[t + 3] = page[t + 2];
                int region = indexes[t] + 256 * indexes[t + 1];
                long[] sum;
                if (!sums.TryGetValue(region, out sum)) sums[region] = sum = new long[4];
                for (int c = 0; c < 3; c++) sum[c] += page[t + c];
                sum[3]++;
            }
            foreach (KeyValuePair<int, long[]> r in sums)
            {
                for (int c = 0; c < 3; c++) colors[r.Key * 4 + c] = (byte)(r.Value[c] / r.Value[3]);
                colors[r.Key * 4 + 3] = 255;
            }
            return m.matched;
        }
    }
}
