/*
 * Switches whole groups of SecondPageManager's buttons between clickable and not, through one
 * instance created on first use. SetPageButtons does the shared work: it gathers a fixed list of
 * page buttons plus every child button of three toolbars and sets them all to one value. It leaves
 * out undo, redo and previous/next page. The OCR, draw, proofreading and delete-all entry points
 * call it, and some of them also switch the add button. Delete-all also turns off undo, redo and
 * page navigation, which ImageManager and ClickImageDown otherwise set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 统一切换 SecondPageManager 中按钮的可点击状态。页面按钮需要已识别的页面；撤销、恢复、上一/下一操作页按各自的状态切换。
/// </summary>
public class ButtonManager
{
    private static ButtonManager instance;

    /// <summary>
    /// The instance is created on the first call and then shared by every caller.
    /// </summary>
    public static ButtonManager Instance()
    {
        if (instance == null)
        {
            instance = new ButtonManager();
        }
        return instance;
    }

    public void Setinteractable(Button button, bool interactable)
    {
        button.interactable = interactable;
    }

    //识别进行中不可操作页面
    public void SetinteractableInOCRProgress(bool interactable)
    {
        SetPageButtons(interactable);
    }

    public void SetInteractableAfterOCR()
    {
        SetPageButtons(true);
    }

    //没有页面时全部不可用
    public void SetInteractableOnDeleteAll()
    {
        SecondPageManager s = SecondPageManager._instance;
        SetPageButtons(false);
        // SetPageButtons skips these six, so without this loop undo, redo and page navigation
        // would stay clickable when no pages are left.
        foreach (Button button in new[] { s.RevokeBtn, s.RestoreBtn, s.editList_RevokeBtn, s.editList_RestoreBtn, s.lastPage, s.nextPage })
        {
            button.interactable = false;
        }
    }

    //绘制区域时不可操作其他页面功能
    public void SetInteractableOnDraw(bool interactable)
    {
        SetPageButtons(interactable);
        SecondPageManager._instance.addBtn.interactable = interactable;
    }

    public void SetInteractableOnProofreadingOrSearchOrDelete(bool interactable)
    {
        SetPageButtons(interactable);
        SecondPageManager._instance.addBtn.interactable = interactable;
    }

    void SetPageButtons(bool interactable)
    {
        SecondPageManager s = SecondPageManager._instance;
        List<Button> buttons = new List<Button>
        {
            s.fileList_SaveBtn, s.fileList_PutOutBtn, s.editList_leftRotateBtn, s.editList_rightRotateBtn,
            s.toolList_ReRecognizeBtn, s.list_InnerBtn, s.innerOCRBtn, s.toolList_drawBtn, s.drawBtn,
            s.toolList_findAndReplaceBtn, s.toolList_proofreadingBtn, s.smaller, s.larger,
        };
        foreach (Transform bar in new[] { s.Tools_left, s.SmallPanel_Top, s.RightPanel_Top })
        {
            foreach (Transform child in bar)
            {
                Button button = child.GetComponent<Button>();
                // Undo, redo and page navigation follow the undo stacks and page history. This
                // check stops the bulk switch from overwriting them when they sit inside these
                // toolbars.
                if (button != s.RevokeBtn && button != s.RestoreBtn && button != s.lastPage && button != s.nextPage)
                {
                    buttons.Add(button);
                }
            }
        }
        foreach (Button button in buttons)
        {
            button.interactable = interactable;
        }
    }
}
