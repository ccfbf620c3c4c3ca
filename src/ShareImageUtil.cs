/*
 * Copies a texture into a new RGB565 texture and alpha-blends a badge into its top-right corner,
 * 10 pixels from each edge.
 */
using UnityEngine;

public static class ShareImageUtil
{
    public static Texture2D ModifyTexture(Texture2D input, Texture2D badge)
    {
        // Add badge 
        Texture2D texture = new Texture2D(input.width, input.height, TextureFormat.RGB565, false);
        texture.filterMode = FilterMode.Bilinear;
        texture.SetPixels32(input.GetPixels32());

        Vector2 position = Vector2.zero;
        position.x = input.width - badge.width - 10;
        position.y = 10;

        int badgeX = (int)position.x;
        // Texture rows count from the bottom, so this puts the badge's top edge 10 pixels below
        // the top. For a 1024×768 input and a 128×64 badge, x = 886 and y = 694.
        int badgeY = (int)(input.height - position.y) - badge.height;
        for (int col = 0; col < badge.width; ++col)
        {
            for (int row = 0; row < badge.height; ++row)
            {
                int x = badgeX + col;
                int y = badgeY + row;

                // Badge pixels that fall outside the input are skipped, so a badge larger than the
                // input is clipped.
                if (x >= 0 && y >= 0 && x < input.width && y < input.height)
                {
                    Color s = badge.GetPixel(col, row);
                    Color t = input.GetPixel(x, y);
                    // Blends by the badge's alpha; the result's alpha is lost because RGB565
                    // stores none.
                    Color r = Color.Lerp(t, s, s.a);

                    texture.SetPixel(x, y, r);
                }
            }
        }

        // Apply sends the SetPixel changes to the GPU; without it the returned texture would not
        // show them.
        texture.Apply();
        
        return texture;
    }


}
