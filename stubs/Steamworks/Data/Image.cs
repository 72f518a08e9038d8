// Stand-in for Steamworks.Data.Image and Steamworks.Data.Color: RGBA pixels of a Steam avatar, 4 bytes a pixel, rows from the top.
namespace Steamworks.Data
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        public Color GetPixel(int x, int y)
        {
            int i = (y * (int)Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }

    public struct Color
    {
        public byte r, g, b, a;
    }
}
