/*
 * Plain data for one recognized page, with empty defaults so no member starts null. Also a
 * clockwise rotation enum whose values count quarter turns.
 */
using UnityEngine;

/// <summary>
/// 一页的识别结果：文字、图片所在行与横坐标、图片纹理、各块类型（"Character,"/"Pictures,"）。
/// </summary>
public class Result
{
    public string text = string.Empty;
    public int[] PicRealIndex = new int[0];
    public int[] PicRealPos_X = new int[0];
    public Texture2D[] textures = new Texture2D[0];
    public string imageDetail = string.Empty;
}

/// <summary>
/// 图片旋转：顺时针每次四分之一圈。
/// </summary>
public enum ImageRotateEnum
{
    Rotate0 = 0,
    Rotate90 = 1,
    Rotate180 = 2,
    Rotate270 = 3,
}
