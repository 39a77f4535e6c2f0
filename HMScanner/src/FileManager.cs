/*
 * Shared file and image helpers, reached through one instance created on first use. SpriteRotate
 * turns a sprite a quarter turn pixel by pixel and is used for page rotation. RemoveItem rebuilds
 * a queue without one value. The two WriteOCRDataToFile overloads save a page's results: one
 * writes the raw export cache bytes, the other writes JSON with the text, the block types and the
 * picture positions.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// 文件与图片工具：旋转缩略图、从识别队列移除一项、写导出缓存与识别结果。
/// </summary>
public class FileManager
{
    private static FileManager instance;

    public static FileManager Instance()
    {
        if (instance == null)
        {
            instance = new FileManager();
        }
        return instance;
    }

    /// <summary>
    /// 返回旋转四分之一圈后的新图片（toRight 为顺时针），并交换 rect 的宽高（rect 可为空）。
    /// </summary>
    public Sprite SpriteRotate(Sprite sprite, RectTransform rect, bool toRight)
    {
        Texture2D source = sprite.texture;
        int w = source.width;
        int h = source.height;
        // The output swaps width and height. With toRight, source pixel (x, y) lands at (y,
        // w-1-x). On a 4x2 image, the top-left pixel (0,1) goes to (1,3), the top-right of the new
        // 2x4 image, which is a clockwise turn in Unity's bottom-left coordinates.
        Texture2D rotated = new Texture2D(h, w);
        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                if (toRight)
                {
                    rotated.SetPixel(y, w - 1 - x, source.GetPixel(x, y));
                }
                else
                {
                    rotated.SetPixel(h - 1 - y, x, source.GetPixel(x, y));
                }
            }
        }
        rotated.Apply();
        if (rect != null)
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.y, rect.sizeDelta.x);
        }
        return Sprite.Create(rotated, new Rect(0, 0, h, w), new Vector2(0.5f, 0.5f));
    }

    //从队列中移除指定项，其余顺序不变
    public Queue<string> RemoveItem(Queue<string> queue, string item)
    {
        Queue<string> rest = new Queue<string>();
        foreach (string s in queue)
        {
            if (s != item)
            {
                rest.Enqueue(s);
            }
        }
        return rest;
    }

    //导出缓存：PutOut/Item<n>.txt，AllPutOut 读取
    public void WriteOCRDataToFile(int index, byte[] data)
    {
        string folder = Application.persistentDataPath + "/PutOut";
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(folder + "/Item" + index + ".txt", data);
    }

    //识别结果：Item<n>/Item<n>.json，存在即表示该页已识别
    public void WriteOCRDataToFile(int index, Result result)
    {
        string folder = Application.persistentDataPath + "/Item" + index;
        Directory.CreateDirectory(folder);
        JsonData json = new JsonData();
        json["text"] = result.text;
        json["imageDetail"] = result.imageDetail;
        json["PicRealIndex"] = ToJson(result.PicRealIndex);
        json["PicRealPos_X"] = ToJson(result.PicRealPos_X);
        File.WriteAllText(folder + "/Item" + index + ".json", json.ToJson());
    }

    JsonData ToJson(int[] values)
    {
        JsonData list = new JsonData();
        list.SetJsonType(JsonType.Array);
        // A null array is written as an empty JSON array.
        foreach (int v in values ?? new int[0])
        {
            list.Add(v);
        }
        return list;
    }
}
