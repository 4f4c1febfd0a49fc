/*
 * Runs the in-stage screen: choosing a stage and its views, sliding between views, the item
 * inventory, the hamburger menu and the end and clear result screens. OnStartApp must run before
 * Init, because Init and the end animation restore positions and alpha recorded there; EnableStage
 * then selects a stage. Views are children of the current stage; the arrow buttons slide them with
 * DOTween and tell the Stage through OnView. Items sit in a list mirrored into fixed slots by
 * SyncItemPanel. topLevelAlphaFilter is switched on while an animation runs and off in its final
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class StageScreenMgr : MonoBehaviour
{
    /// <summary>
    /// Set by OnClickNewOpPanel; GoToEnd waits until it is true.
    /// </summary>
    [HideInInspector]
    public bool clickNewOpPanel;

    /// <summary>
    /// Counts finished endings and clears; every fourth one requests an interstitial.
    /// </summary>
    int interCount;

    float originalHumbergerMenuPositionY;
    public RectTransform humbergerMenu;

    public RectTransform stageScreen;
    public GameObject blackFilter;
    public GameObject alphaFilter;
    public GameObject topLevelAlphaFilter;
    public RectTransform stageRoot;

    /// <summary>
    /// One entry per stageRoot child, indexed by stageNumber - 1; built on the first Init only.
    /// </summary>
    RectTransform[] stages;
    RectTransform crntStage;

    public RectTransform itemGetPanel;
    /// <summary>
    /// Number of inventory slots; itemComponents and SyncItemPanel both assume exactly this many.
    /// </summary>
    const int MAX_ITEM_COUNT = 4;
    /// <summary>
    /// Held items in pickup order; items[i] is shown in slot i.
    /// </summary>
    List<ItemDef> items;

    public Image stageClearView;
    public RectTransform stageClearLabel;
    public RectTransform stageClearYuusha;
    public CanvasGroup stageClearGroup;
    public Text stageClearStageNumberLabel;
    /// <summary>
    /// Recorded in OnStartApp, because the end animation zeroes the view's alpha and then fades
    /// back to this value.
    /// </summary>
    float originalGameOverViewAlpha;
    public GameObject hideInNovel;

    public Sprite[] seikenSprites;
    public Image stageClearSeiken;

    public RectTransform shareBtn;
    public GameObject reviewPanelRoot;
    public GameObject newOpPanelRoot;

    public TitleScreenMgr titleScreenMgr;

    public Image gameOverView;
    public RectTransform gameOverLabel;
    public RectTransform gameOverYuusha;
    public CanvasGroup gameOverGroup;
    public Text gameOverStageNumberLabel;

    /// <summary>
    /// One-based stage number, set by EnableStage.
    /// </summary>
    int stageNumber;

    public GameObject rightBtn;
    public GameObject leftBtn;

    /// <summary>
    /// Zero-based index of the visible view among crntStage's children.
    /// </summary>
    int crntViewIndex;
    int totalViewNum;

    public RectTransform itemPanel;
    Item[] itemComponents = new Item[MAX_ITEM_COUNT];
    int crntItemNum;

    public void StartStage()
    {
        // Requires EnableStage to have set crntStage.
        var stage = crntStage.GetComponent<Stage>();
        stage.OnStart();
    }

    float _originalItemGetPanelY;

    public float originalItemGetPanelY
    {
        get
        {
            return _originalItemGetPanelY;
        }
        private set
        {
            _originalItemGetPanelY = value;
        }
    }

    public Image itemGetPanelImage;

    public void OnStartApp()
    {
        // Without this call originalItemGetPanelY stays 0, and Init would move the item-get panel
        // there.
        originalItemGetPanelY = itemGetPanel.anchoredPosition.y;
        this.originalHumbergerMenuPositionY = humbergerMenu.anchoredPosition.y;
        this.originalGameOverViewAlpha = gameOverView.color.a;
    }

    public void Init()
    {
        App.instance.Log("StageScreenMgr.Init");
        hideInNovel.gameObject.SetActive(true);

        crntDraggingItem = null;
        crntGettingItemDef = null;

        blackFilter.SetActive(false);
        alphaFilter.SetActive(false);
        alphaFilter.GetComponent<Image>().color = new Color32(0, 0, 0, 0);

        humbergerMenu.gameObject.SetActive(false);
        // Parks the menu one full stage-screen height below, the start point of its slide-in.
        humbergerMenu.anchoredPosition = new Vector2(humbergerMenu.anchoredPosition.x, -stageScreen.sizeDelta.y);

        // Only the first call caches and deactivates the stage roots; later calls reuse the array.
        if (stages == null)
        {
            stages = new RectTransform[stageRoot.childCount];
            for (int i = 0; i < stageRoot.childCount; ++i)
            {
                var c = stageRoot.GetChild(i).GetComponent<RectTransform>();
                c.gameObject.SetActive(false);
                stages[i] = c;
            }
        }

        itemGetPanel.gameObject.SetActive(false);
        itemGetPanel.transform.localScale = Vector3.zero;

        itemGetPanel.anchoredPosition = new Vector2(itemGetPanel.anchoredPosition.x, originalItemGetPanelY);

        // A fresh list empties the inventory, and SyncItemPanel then passes null to every slot.
        this.items = new List<ItemDef>();
        for (int i = 0; i < itemPanel.childCount; ++i)
        {
            var item = itemPanel.GetChild(i).GetComponent<Item>();
            itemComponents[i] = item;
        }
        SyncItemPanel();

        this.gameOverView.gameObject.SetActive(false);
        this.stageClearView.gameObject.SetActive(false);
    }

    public void OnClickRetryBtn()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);

        titleScreenMgr.OnRetry(stageNumber);

        Init();
        // Turning the stage off and on again makes its components receive Unity's disable and
        // enable callbacks.
        crntStage.gameObject.SetActive(false);
        crntStage.gameObject.SetActive(true);
    }

    public void OnClickTopBtn()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);

        Init();
        crntStage.gameObject.SetActive(false);
        crntStage.gameObject.SetActive(true);
        // Leaves the stage inactive after cycling it, before returning to the title.
        crntStage.gameObject.SetActive(false);

        titleScreenMgr.ToTopFromStage();
    }

    public IEnumerator GoToEnd(Ends.EndType endType, bool enableBlackBg = true)
    {
        var end = App.instance.ends.Get(endType);
        // The end's zero-based index is shown one-based: index 0 reads "END No.1".
        yield return NewNovelScreenMgr.instance.Msg("END No." + (end.index + 1) + "\n" + end.title, null, NewNovelScreenMgr.FaceType.None, true);
        App.instance.SaveEnd(endType, true);

        yield return DoEndI(enableBlackBg);

        // A missing key reads as -1, so this panel appears only until "AllEnd" has been saved as
        // 1, and then never again.
        var allEnd = PlayerPrefs.GetInt("AllEnd", -1);
        if (allEnd != 1)
        {
            if (App.instance.ends.AllowNewOp())
            {
                yield return new WaitForSeconds(0.4f);
                this.newOpPanelRoot.SetActive(true);
                NewNovelScreenMgr.instance.gameObject.SetActive(false);

                PlayerPrefs.SetInt("AllEnd", 1);
                PlayerPrefs.Save();
                App.instance.PlaySE(App.instance.itemGetSE);

                // Holds the coroutine until the player taps the panel.
                yield return new WaitUntil(() => clickNewOpPanel);
                NewNovelScreenMgr.instance.gameObject.SetActive(true);
            }
        }

        // Hides the novel screen on every path, whether or not the panel was shown.
        NewNovelScreenMgr.instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same animation as DoEnd, but waits for the sequence to finish and then counts the end toward
    /// the interstitial.
    /// </summary>
    IEnumerator DoEndI(bool enableBlackBg)
    {
        App.instance.StopBGM();
        this.hideInNovel.gameObject.SetActive(false);
        App.instance.PlaySE(App.instance.gameoverSE);

        CloseHumbergerMenuBtn();

        // Shows the stage number followed by a fixed suffix.
        gameOverStageNumberLabel.text = stageNumber + "剣め";

        gameOverView.gameObject.SetActive(true);
        var alpha = originalGameOverViewAlpha;
        gameOverView.SetAlpha(0);

        // Records the label's resting Y, moves it one screen height up, and the sequence drops it
        // back with a bounce.
        var gameOverLabelY = gameOverLabel.anchoredPosition.y;
        gameOverLabel.anchoredPosition = new Vector2(0, stageScreen.sizeDelta.y);

        // The hero starts flattened to zero height and grows back to its recorded Y scale over 0.4
        // s, alongside the 1 s label drop.
        var gameOverYuushaScaleY = gameOverYuusha.localScale.y;
        gameOverYuusha.localScale = new Vector3(gameOverYuusha.localScale.x, 0, 1);

        gameOverGroup.alpha = 0;

        topLevelAlphaFilter.SetActive(true);

        // Starts the share button at x 70; the relative move below shifts it 140 units left.
        shareBtn.anchoredPosition = new Vector2(70, shareBtn.anchoredPosition.y);
        shareBtn.gameObject.SetActive(true);

        // Timeline with the backdrop: 0–1 s label and hero, 1–2 s pause, 2–2.5 s backdrop fade,
        // 2.5–3 s group fade and share slide. Without it, the group fade starts at 2 s.
        var seq = DOTween.Sequence();

        seq.Join(gameOverLabel.DOLocalMoveY(gameOverLabelY, 1f).SetEase(Ease.OutBounce));
        seq.Join(gameOverYuusha.DOScaleY(gameOverYuushaScaleY, 0.4f));
        seq.AppendInterval(1f);
        if (enableBlackBg)
        {
            seq.Append(gameOverView.DOFade(alpha, 0.5f));
        }
        seq.Append(gameOverGroup.DOFade(1f, 0.5f));

        // Join runs the share slide together with the group fade rather than after it.
        seq.Join(shareBtn.DOLocalMoveX(-140, 0.5f).SetRelative());
        seq.AppendCallback(delegate
        {
            topLevelAlphaFilter.SetActive(false);
        });
        yield return NewNovelScreenMgr.instance.Seq(seq);

        Inter();
    }

    void Inter()
    {
        this.interCount++;
        // Example: the first three calls raise the count to 1, 2 and 3; the fourth resets it to 0
        // and requests the ad.
        if (this.interCount >= 4)
        {
            this.interCount = 0;
            App.instance.RequestInterstitial();
        }
    }

    /// <summary>
    /// Starts the same result animation as DoEndI and returns at once, with no interstitial
    /// counting.
    /// </summary>
    void DoEnd(bool enableBlackBg)
    {
        App.instance.StopBGM();
        this.hideInNovel.gameObject.SetActive(false);
        App.instance.PlaySE(App.instance.gameoverSE);

        CloseHumbergerMenuBtn();

        gameOverStageNumberLabel.text = stageNumber + "剣め";

        gameOverView.gameObject.SetActive(true);
        var alpha = originalGameOverViewAlpha;
        gameOverView.SetAlpha(0);

        var gameOverLabelY = gameOverLabel.anchoredPosition.y;
        gameOverLabel.anchoredPosition = new Vector2(0, stageScreen.sizeDelta.y);

        var gameOverYuushaScaleY = gameOverYuusha.localScale.y;
        gameOverYuusha.localScale = new Vector3(gameOverYuusha.localScale.x, 0, 1);

        gameOverGroup.alpha = 0;

        topLevelAlphaFilter.SetActive(true);

        shareBtn.anchoredPosition = new Vector2(70, shareBtn.anchoredPosition.y);
        shareBtn.gameObject.SetActive(true);

        var seq = DOTween.Sequence();

        seq.Join(gameOverLabel.DOLocalMoveY(gameOverLabelY, 1f).SetEase(Ease.OutBounce));
        seq.Join(gameOverYuusha.DOScaleY(gameOverYuushaScaleY, 0.4f));
        seq.AppendInterval(1f);
        if (enableBlackBg)
        {
            seq.Append(gameOverView.DOFade(alpha, 0.5f));
        }
        seq.Append(gameOverGroup.DOFade(1f, 0.5f));

        seq.Join(shareBtn.DOLocalMoveX(-140, 0.5f).SetRelative());
        seq.AppendCallback(delegate
        {
            topLevelAlphaFilter.SetActive(false);
        });
        seq.Play();
    }

    public void OnClickEndBtn(bool enableBlackBg = true)
    {
        App.instance.PlaySE(App.instance.posiBtnSE);
        DoEnd(enableBlackBg);
    }

    public void StageClear()
    {
        this.hideInNovel.SetActive(false);
        App.instance.StopBGM();
        App.instance.PlaySE(App.instance.clearSE);
        stageClearStageNumberLabel.text = stageNumber + "剣め";

        stageClearView.gameObject.SetActive(true);
        var alpha = stageClearView.color.a;
        stageClearView.SetAlpha(0);

        // Stages 10 and 12 show no sword; any other stage n uses seikenSprites[n - 1], so stage 3
        // shows seikenSprites[2].
        if (stageNumber != 10 && stageNumber != 12)
        {
            this.stageClearSeiken.gameObject.SetActive(true);
            this.stageClearSeiken.sprite = this.seikenSprites[stageNumber-1];
            this.stageClearSeiken.SetNativeSize();
        }
        else
        {
            this.stageClearSeiken.gameObject.SetActive(false);
        }

        // The label grows from zero to full size over 1 s while the hero's height restores over
        // 0.4 s.
        stageClearLabel.transform.localScale = Vector3.zero;
        var stageClearYuushaScaleY = stageClearYuusha.localScale.y;
        stageClearYuusha.localScale = new Vector3(stageClearYuusha.localScale.x, 0, 1);

        stageClearGroup.alpha = 0;

        topLevelAlphaFilter.SetActive(true);

        shareBtn.anchoredPosition = new Vector2(70, shareBtn.anchoredPosition.y);
        shareBtn.gameObject.SetActive(true);

        var seq = DOTween.Sequence();

        seq.Join(stageClearLabel.transform.DOScale(1, 1f).SetEase(Ease.OutQuint));
        seq.Join(stageClearYuusha.DOScaleY(stageClearYuushaScaleY, 0.4f));
        seq.AppendInterval(1f);
        seq.Append(stageClearView.DOFade(alpha, 0.5f));
        seq.Append(stageClearGroup.DOFade(1f, 0.5f));

        seq.Join(shareBtn.DOLocalMoveX(-140, 0.5f).SetRelative());
        seq.AppendCallback(delegate
        {
            topLevelAlphaFilter.SetActive(false);
            // The check runs before SaveClearedStage is called for this stage, so the review
            // prompt depends on the value held before this clear.
            if (App.clearedStageNumber < 6 && stageNumber == 6)
            {
                reviewPanelRoot.SetActive(true);
            }

            App.instance.SaveClearedStage(stageNumber);

            Inter();
        });
        seq.Play();
    }

    public void OnClickReviewOk()
    {
        reviewPanelRoot.SetActive(false);
        Application.OpenURL(App.url);
    }

    public void OnClickReviewAtode()
    {
        App.instance.PlaySE(App.instance.closeBtnSE);
        reviewPanelRoot.SetActive(false);
    }

    void SyncItemPanel()
    {
        for (int i = 0; i < MAX_ITEM_COUNT; ++i)
        {
            // Slots beyond the item count get null: with 2 items, slots 0 and 1 show them and
            // slots 2 and 3 are cleared.
            ItemDef itemDef = i < items.Count ? items[i] : null;
            itemComponents[i].Sync(itemDef);
        }
    }

    public void EnableStage(int stageNumber)
    {
        this.stageNumber = stageNumber;
        shareBtn.gameObject.SetActive(false);

        // stageNumber is one-based, so stage 1 maps to stages[0].
        crntStage = stages[stageNumber - 1];
        crntStage.gameObject.SetActive(true);

        totalViewNum = crntStage.childCount;
        crntViewIndex = 0;
        // Each view is switched on and off once so its components go through activation, then
        // reset to the origin; only view 0 is left visible.
        for (int i = 0; i < totalViewNum; ++i)
        {
            var go = crntStage.GetChild(i).gameObject;
            go.SetActive(true);
            go.SetActive(false);
            go.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        crntStage.GetChild(0).gameObject.SetActive(true);
        SyncMoveBtnState();
    }

    void SyncMoveBtnState()
    {
        leftBtn.SetActive(false);
        rightBtn.SetActive(false);
        // Examples: with one view neither arrow shows; with three views, index 0 shows only right,
        // index 1 both and index 2 only left.
        if (totalViewNum == 1)
        {
            return;
        }

        if (crntViewIndex > 0)
        {
            leftBtn.SetActive(true);
        }

        if (crntViewIndex < (totalViewNum - 1))
        {
            rightBtn.SetActive(true);
        }
    }

    public void OnClickHumbergerMenuBtn()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);
        topLevelAlphaFilter.SetActive(true);
        blackFilter.SetActive(true);
        humbergerMenu.gameObject.SetActive(true);

        var seq = DOTween.Sequence();
        // Slides the menu from its parked position up to the Y recorded in OnStartApp.
        seq.Append(humbergerMenu.DOLocalMoveY(this.originalHumbergerMenuPositionY, Globals.SLIDE_MENU_DUR));
        seq.AppendCallback(delegate
        {
            topLevelAlphaFilter.SetActive(false);
        }).Play();
    }

    public void CloseHumbergerMenuBtn()
    {
        // Closes at once, without animation, back to the parked position Init uses.
        blackFilter.SetActive(false);
        humbergerMenu.anchoredPosition = new Vector2(humbergerMenu.anchoredPosition.x, -stageScreen.sizeDelta.y);
        humbergerMenu.gameObject.SetActive(false);
    }

    public void OnClickCloseHumbergerMenuBtn()
    {
        App.instance.PlaySE(App.instance.closeBtnSE);
        CloseHumbergerMenuBtn();
    }

    public void OnClickMoveLeftBtn()
    {
        // Requires crntViewIndex > 0, which holds while the left arrow is visible.
        App.instance.PlaySE(App.instance.msgClickSE);
        this.topLevelAlphaFilter.SetActive(true);
        var crntView = crntStage.GetChild(crntViewIndex).GetComponent<RectTransform>();
        var leftView = crntStage.GetChild(crntViewIndex - 1).GetComponent<RectTransform>();
        // Places the left neighbour one screen width to the left so both views slide right by one
        // width together.
        leftView.anchoredPosition = new Vector2(-stageScreen.sizeDelta.x, 0);
        crntView.gameObject.SetActive(true);
        leftView.gameObject.SetActive(true);
        // The index changes before the slide so the arrows update at once; OnView receives the new
        // index only after the outgoing view is hidden.
        crntViewIndex--;
        SyncMoveBtnState();

        var seq = DOTween.Sequence();
        seq.Join(leftView.DOLocalMoveX(0f, Globals.SLIDE_VIEW_DUR));
        seq.Join(crntView.DOLocalMoveX(stageScreen.sizeDelta.x, Globals.SLIDE_VIEW_DUR));
        seq.AppendCallback(delegate
        {
            crntView.gameObject.SetActive(false);
            topLevelAlphaFilter.SetActive(false);
            crntStage.GetComponent<Stage>().OnView(crntViewIndex);
        });
        seq.Play();
    }

    public void OnClickMoveRightBtn()
    {
        // Mirror of the left move: the right neighbour starts one width to the right and both
        // slide left.
        App.instance.PlaySE(App.instance.msgClickSE);

        this.topLevelAlphaFilter.SetActive(true);
        var crntView = crntStage.GetChild(crntViewIndex).GetComponent<RectTransform>();
        var rightView = crntStage.GetChild(crntViewIndex + 1).GetComponent<RectTransform>();
        rightView.anchoredPosition = new Vector2(stageScreen.sizeDelta.x, 0);
        crntView.gameObject.SetActive(true);
        rightView.gameObject.SetActive(true);
        crntViewIndex++;
        SyncMoveBtnState();

        var seq = DOTween.Sequence();
        seq.Join(crntView.DOLocalMoveX(-stageScreen.sizeDelta.x, Globals.SLIDE_VIEW_DUR));
        seq.Join(rightView.DOLocalMoveX(0f, Globals.SLIDE_VIEW_DUR));
        seq.AppendCallback(delegate
        {
            crntView.gameObject.SetActive(false);
            topLevelAlphaFilter.SetActive(false);
            crntStage.GetComponent<Stage>().OnView(crntViewIndex);
        });
        seq.Play();
    }

    /// <summary>
    /// Always returns child 0, whatever the current view index.
    /// </summary>
    RectTransform GetLeftView()
    {
        return crntStage.GetChild(0).GetComponent<RectTransform>();
    }

    RectTransform GetRightView()
    {
        return crntStage.GetChild(1).GetComponent<RectTransform>();
    }

    public ItemDef crntGettingItemDef
    {
        get
        {
            return _crntGettingItemDef;
        }
        set
        {
            _crntGettingItemDef = value;
        }
    }
    ItemDef _crntGettingItemDef;

    public void SetEnabledTopLevelFilter(bool enabled)
    {
        topLevelAlphaFilter.SetActive(enabled);
    }

    /// <summary>
    /// Its setter logs the slot index, or -1 when cleared.
    /// </summary>
    Item crntDraggingItem
    {
        get
        {
            return _crntDraggingItem;
        }
        set
        {
            _crntDraggingItem = value;
            int index = crntDraggingItem != null ? crntDraggingItem.index : -1;
            App.instance.Log("set crntDraggingItem: " + index);
        }
    }
    Item _crntDraggingItem;

    public void SetDraggingItem(Item item)
    {
        crntDraggingItem = item;
    }

    /// <summary>
    /// 一度使ったアイテムを消費する。
    /// </summary>
    public void Consume(Item item)
    {
        // Removing by slot index shifts later items down one place; SyncItemPanel then redraws
        // every slot to match.
        int index = item.index;
        items.RemoveAt(index);

        itemGetPanel.gameObject.SetActive(false);

        SyncItemPanel();
    }

    /// <summary>
    /// アイテムを使う
    /// </summary>
    public bool UseItem(string itemName, bool consume = true)
    {
        // Returns false when nothing is being dragged.
        var item = crntDraggingItem;
        if (item == null)
        {
            return false;
        }

        int index = item.index;
        // Relies on the dragged slot's index matching its position in items.
        string thisName = this.items[index].itemName;
        App.instance.Log("Use Item: dragging: " + thisName + ", required: " + itemName + ", " + (thisName == itemName));
        if (thisName != itemName)
        {
            return false;
        }

        // Passing false only checks the match and leaves the item held.
        if (consume)
        {
            item.Consume();
        }

        return true;
    }

    public GameObject settingPanelPrefab;

    public void OnClickSettingBtn()
    {
        CloseHumbergerMenuBtn();
        Globals.ShowSettingPanel(settingPanelPrefab, this.GetComponent<RectTransform>(), topLevelAlphaFilter);
    }

    public void OnClickNextStageBtn()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);

        // Hides the finished stage before OnRetry is asked for the next stage number.
        crntStage.gameObject.SetActive(false);
        titleScreenMgr.OnRetry(stageNumber + 1);

        Init();
        crntStage.gameObject.SetActive(false);
        crntStage.gameObject.SetActive(true);
    }

    public void GetItem()
    {
        // The new item takes the slot at the old count: holding 2 items, it goes into child 2.
        // This assumes fewer items are held than itemPanel has children.
        int i = items.Count;
        items.Add(crntGettingItemDef);

        crntItemNum++;

        var itemSlot = itemPanel.GetChild(i);

        var canvasGroup = itemSlot.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;

        itemSlot.GetComponent<Image>().sprite = crntGettingItemDef.sprite;
        itemSlot.GetComponent<Item>().Sync(crntGettingItemDef);
    }

    public void OnClickNewOpPanel()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);

        newOpPanelRoot.SetActive(false);
        // Releases the wait in GoToEnd.
        clickNewOpPanel = true;
    }
}
