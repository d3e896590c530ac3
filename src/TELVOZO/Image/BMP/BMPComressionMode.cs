namespace TELVOZO.Image.BMP
{
    /// <summary>
    /// The compression field of the BMP info header.
    /// </summary>
    public enum BMPComressionMode : int
    {
        BI_RGB = 0,
        BI_RLE8 = 1,
        BI_RLE4 = 2,
        BI_BITFIELDS = 3,
        BI_JPEG = 4,
        BI_PNG = 5,
        BI_ALPHABITFIELDS = 6,
    }
}
