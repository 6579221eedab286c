// Stand-in for the AugmentedRealityPaint native library (colouring-page extraction for AR books).
// No native code runs: a marker is a plain non-zero handle, it is never busy, and extraction
// always fails (there are no camera frames to read), so no colouring is ever generated.
using System;

public static class AugmentedRealityPaint
{
    public static UIntPtr ARCreateMarker()
    {
        return new UIntPtr(1);
    }

    public static void ARFreeMarker(UIntPtr marker)
    {
    }

    public static bool ARIsGenerating(UIntPtr marker)
    {
        return false;
    }

    public static bool ARIsReadyToGenerate(UIntPtr marker)
    {
        return false;
    }

    // Non-zero: nothing extracted.
    public static int ARExtract(UIntPtr marker, int textureWidth, int textureHeight, byte[] imagePixels, int imageBpp, int imageOffset,
        int imageWidth, int imageHeight, int imageStride, float markerWidth, float markerHeight, float screenRatio, float flip,
        float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
        float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
    {
        return -1;
    }

    // Zero match points: nothing generated.
    public static int ARGenerate(UIntPtr marker, int matchPoints, byte[] indexes, byte[] colors, byte[] texture, int textureWidth, int textureHeight, int quality)
    {
        return 0;
    }
}
