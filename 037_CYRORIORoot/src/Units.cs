using System;

namespace CYRORIO.Root;

public static class Units
{
    public const int kB= 1024; // (bytes in a kilobyte)
    public const int MB = 1048576;// (bytes in a megabyte)
    public const int GB = 1073741824;// (bytes in a gigabyte)

    /// <summary>
    /// For example, 1536 / Units.kB gives 1.5, and 1.23456 rounds to 1.23 with the default two
    /// digits.
    /// </summary>
    public static double Round(double x, int digits = 2)
    {
        return Math.Round(x, digits);
    }
}
