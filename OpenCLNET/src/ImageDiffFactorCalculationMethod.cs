/*
 * Reduces per-tile difference values and tile grid geometry to one float.
 */
namespace OpenCLNET
{
    public delegate float ImageDiffFactorCalculationMethod(float[] tileDiffs, int tileSizeX, int tileSizeY, int numberOfhorizontalTiles, int numberOfverticalTiles);
}
