/*
 * Cuts a rectangle out of a texture and saves textures as numbered PNG files. Capture uses it for
 * both screen captures and page captures.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 截取的图片区域：从整张图中按拖出的矩形截取，并保存为 PNG。
/// </summary>
public class CutImage
{
    //矩形宽或高小于此值视为无效
    public const int MinSize = 10;
    private int count;

    /// <summary>
    /// 按两点（左下角为原点，与 Input.mousePosition 相同）截取；矩形太小时返回 null。
    /// </summary>
    public Texture2D Cut(Texture2D source, Vector3 from, Vector3 to)
    {
        // Min and Max order the corners, so the drag direction does not matter, and the result is
        // then clamped to the image. For example, dragging from (300,50) to (100,200) on an image
        // 250 wide gives x 100..250 and y 50..200.
        int x1 = Mathf.Clamp((int)Mathf.Min(from.x, to.x), 0, source.width);
        int y1 = Mathf.Clamp((int)Mathf.Min(from.y, to.y), 0, source.height);
        int x2 = Mathf.Clamp((int)Mathf.Max(from.x, to.x), 0, source.width);
        int y2 = Mathf.Clamp((int)Mathf.Max(from.y, to.y), 0, source.height);
        if (x2 - x1 < MinSize || y2 - y1 < MinSize)
        {
            return null;
        }
        Texture2D texture = new Texture2D(x2 - x1, y2 - y1);
        texture.SetPixels(source.GetPixels(x1, y1, x2 - x1, y2 - y1));
        texture.Apply();
        return texture;
    }

    //保存到 persistentDataPath/Capture<n>.png
    public string Save(Texture2D texture)
    {
        // count goes up with each call on this instance, so successive captures get separate
        // files. A new instance starts again at 0.
        string path = Application.persistentDataPath + "/Capture" + count++ + ".png";
        File.WriteAllBytes(path, texture.EncodeToPNG());
        return path;
    }
}
