/*
 * Behaviour attached to each page's toggle in the page list. In delete mode, toggling adds the
 * page to SecondPageManager's delete list or removes it. Otherwise, turning the toggle on makes
 * this the selected page. That updates ImageManager's selection and previous-page history, the
 * page number and the title, then shows the rotated image and the page's recognised text. Page
 * images are read from persistentDataPath/Item<id>.png and rotated by imageRotate clockwise
 * quarter turns. ToOCR uploads the image and queues it in ImageManager.uploading so that the
 * upload callback can find this page again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 一页（Item_n/Toggle）：选中时显示页面与文字，移除模式下勾选待删除，提交识别。
/// </summary>
public class ClickImageDown : MonoBehaviour
{
    public string path;
    public int id;
    public ImageRotateEnum imageRotate;
    //未识别标记
    public GameObject mark;
    public Result result = new Result();
    //逐行校对：每行文字的位置 x1,y1,x2,y2（左上角为原点）
    public List<string> picPosProofreading = new List<string>();

    void Awake()
    {
        mark = transform.Find("mark").gameObject;
        GetComponent<Toggle>().onValueChanged.AddListener(OnClickImageDown);
    }

    public void OnClickImageDown(bool isOn)
    {
        SecondPageManager second = SecondPageManager._instance;
        string itemName = transform.parent.name;
        if (second.ToDelete)
        {
            //移除模式：勾选加入或移出待删除列表
            if (isOn && !second.itemToDelete.Contains(itemName))
            {
                // The Contains check keeps a page name from being listed twice.
                second.itemToDelete.Add(itemName);
            }
            else if (!isOn)
            {
                second.itemToDelete.Remove(itemName);
            }
            transform.Find("delete_select").gameObject.SetActive(isOn);
            return;
        }
        if (!isOn)
        {
            return;
        }
        ImageManager manager = ImageManager._instance;
        //记录上一操作页
        if (manager.SelectPicNum != -1 && manager.SelectPicNum != id)
        {
            // Only a different page that was already selected becomes the previous page, so
            // re-selecting the shown page keeps the history. For example, selecting page id 3
            // while id 5 is shown sets lastPageIndex to 5.
            manager.lastPageIndex = manager.SelectPicNum;
        }
        // The previous page may have been deleted since, so the button is enabled only if its
        // Item_<n> object still exists.
        second.lastPage.interactable = manager.lastPageIndex != -1 && second.content.Find("Item_" + manager.lastPageIndex) != null;
        manager.selectImageItemIndex = itemName;
        manager.selectImagePath = path;
        manager.SelectPicNum = id;
        second.UpAndDownArrow = true;
        // Sibling indexes start at zero, so adding 1 gives the page number shown to the user.
        second.pageInputField.text = (transform.parent.GetSiblingIndex() + 1).ToString();
        second.selectFileName.text = path + "     一共 " + second.content.childCount + " 页";
        ToShow();
        manager.ShowText(this);
    }

    /// <summary>
    /// 页面图片按 imageRotate 旋转；rect 为空时只得到图片。
    /// </summary>
    public Sprite PageSprite(RectTransform rect)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/Item" + id + ".png"));
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        if (rect != null)
        {
            rect.sizeDelta = new Vector2(texture.width, texture.height);
        }
        // (int)imageRotate is the number of clockwise quarter turns, so a value of 2 turns the
        // page upside down. Each turn also swaps the width and height of rect.
        for (int i = 0; i < (int)imageRotate; i++)
        {
            sprite = FileManager.Instance().SpriteRotate(sprite, rect, true);
        }
        return sprite;
    }

    //显示旋转后的页面（只在本页为显示中的页面时）
    public void ToShow()
    {
        ImageManager manager = ImageManager._instance;
        if (id != manager.SelectPicNum)
        {
            return;
        }
        manager.smallImage.sprite = PageSprite(manager.smallImage.GetComponent<RectTransform>());
        manager.ToScale = true;
    }

    //按显示的方向上传识别；region 为绘制区域时只识别该区域
    public void ToOCR(Texture2D region = null)
    {
        // The MD5 of the PNG becomes the upload file name. OCRIdentify later takes that name from
        // the end of the returned URL to find this entry in uploading, and uses the first match.
        Texture2D texture = region ?? PageSprite(null).texture;
        byte[] bytes = texture.EncodeToPNG();
        string fileName = LoadManager.GetMD5Hash(bytes) + ".png";
        ImageManager._instance.uploading.Add(Tuple.Create(fileName, this, texture));
        LoadManager._instance.StartCoroutine(LoadManager._instance.UpLoadImage(bytes, this, fileName, ImageManager._instance.To_OCRIdentify));
    }

    //清除识别数据（重新识别、绘制区域）
    public void DrawData_Reset()
    {
        result = new Result();
        picPosProofreading.Clear();
        // With the edited copy removed, ShowText falls back to the new empty result.
        ImageManager._instance.OCRIdentifyEditDic.Remove(id);
        ImageManager._instance.ShowText(this);
    }
}
