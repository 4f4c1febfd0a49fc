/*
 * Runs a dialogue screen as coroutines that a caller yields one after another. Msg types text out
 * over time and waits for a click, Options shows buttons and waits for a choice, Seq plays a
 * DOTween sequence and waits for it to finish, and ShowGetItemPanel animates an item panel owned
 * by stageScreenMgr. Public click handlers and button listeners set fields that the waiting
 * coroutines poll every frame, so these fields are shared by all callers. Init must run before
 * layout switching, because SyncFaceType restores and mirrors the values Init records. Opening
 * chains all of this into a scripted scene, and FadeResetOp or ResetOp then hides the screen
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class NewNovelScreenMgr : MonoBehaviour
{
    public static NewNovelScreenMgr instance;

    public GameObject msgPanel;
    public Text msgComponent;
    public RectTransform facePanel;
    public Image face;
    public RectTransform options;

    /// <summary>
    /// The full text of the message being typed out. Msg's per-frame predicate reads it to cut the
    /// shown substring.
    /// </summary>
    private string crntMsg;
    /// <summary>
    /// Seconds since the current message started typing, advanced inside Msg's WaitWhile predicate.
    /// </summary>
    private float time;
    /// <summary>
    /// Each character takes 0.04 s, so a 50-character message finishes typing after 2 s unless a
    /// click skips ahead.
    /// </summary>
    private const float TIME_PER_CHAR = 0.04f;
    /// <summary>
    /// Set by OnClickBtnFilter. Msg uses it twice: once to finish the typing and once to dismiss
    /// the message.
    /// </summary>
    private bool clicked;
    private bool seqEnd;
    /// <summary>
    /// Stays -1 while Options waits. An option listener sets it to that button's child index.
    /// </summary>
    public int selectedOptionIndex { get; private set; }

    public GameObject itemAlphaFilter;
    public StageScreenMgr stageScreenMgr;
    private bool getItemPanelClicked;

    public GameObject novelBtnFilter;
    public GameObject novelBgFilter;
    public RectTransform chara1;
    public RectTransform chara2;

    /// <summary>
    /// These three values are captured in Init. SyncFaceType uses them to restore the Left layout
    /// and negates them for the Right layout.
    /// </summary>
    float originalFacePanelX;
    float originalmsgComponentX;
    float originalMsgPanelWidth;
    /// <summary>
    /// Text width used when no face is shown, so the text can take the space of the hidden face
    /// panel.
    /// </summary>
    const float wideMsgPanelWidth = 681f;

    /// <summary>
    /// Starts as Initial, the enum's first value. This differs from None, Left and Right, so the
    /// first SyncFaceType call with any of them always applies a layout.
    /// </summary>
    FaceType lastFaceType;
    public enum FaceType { Initial, None, Left, Right };


    public Sprite yuushaKao;
    public Sprite maouKao;


    /// <summary>
    /// Puts the screen into its hidden start state, then caches the layout values. These are read
    /// here, before any SyncFaceType call, so the cache holds the authored layout and not a widened
    /// or mirrored one.
    /// </summary>
    public void Init() {
        gameObject.SetActive(false);
        novelBgFilter.GetComponent<Image>().SetAlpha(0);
        GetComponent<CanvasGroup>().alpha = 1;
        chara1.gameObject.SetActive(false);
        chara2.gameObject.SetActive(false);

        HideMsgPanel();
        originalFacePanelX = facePanel.anchoredPosition.x;
        originalmsgComponentX = msgComponent.GetComponent<RectTransform>().anchoredPosition.x;
        originalMsgPanelWidth = msgComponent.GetComponent<RectTransform>().sizeDelta.x;
    }


    /// <summary>
    /// Returns early when the layout already matches, so repeated messages from the same side do no
    /// work. Right mirrors Left by negating x. For example, a face panel at x -300 moves to 300,
    /// and the text moves the same way. Initial has no case, so passing it only updates
    /// lastFaceType.
    /// </summary>
    void SyncFaceType(FaceType faceType) {
        if (lastFaceType == faceType) { return; }

        lastFaceType = faceType;
        switch (faceType) {
            case FaceType.None:
                facePanel.gameObject.SetActive(false);

                var rt = msgComponent.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(wideMsgPanelWidth, rt.sizeDelta.y);
                rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);

                break;
            case FaceType.Left:
                facePanel.gameObject.SetActive(true);

                facePanel.anchoredPosition = new Vector2(originalFacePanelX, facePanel.anchoredPosition.y);

                var rt2 = msgComponent.GetComponent<RectTransform>();
                rt2.anchoredPosition = new Vector2(originalmsgComponentX, rt2.anchoredPosition.y);
                rt2.sizeDelta = new Vector2(originalMsgPanelWidth, rt2.sizeDelta.y);
                break;
            case FaceType.Right:
                facePanel.gameObject.SetActive(true);

                facePanel.anchoredPosition = new Vector2(-originalFacePanelX, facePanel.anchoredPosition.y);

                var rt3 = msgComponent.GetComponent<RectTransform>();
                rt3.anchoredPosition = new Vector2(-originalmsgComponentX, rt3.anchoredPosition.y);
                rt3.sizeDelta = new Vector2(originalMsgPanelWidth, rt3.sizeDelta.y);
                break;
        }
    }


    /// <summary>
    /// Shows one message and returns after the player dismisses it. A null kao keeps the previous
    /// face sprite. With closeMsgPanel false, the panel stays open for the next message.
    /// </summary>
    public IEnumerator Msg(string msg, Sprite kao, FaceType faceType = FaceType.None, bool closeMsgPanel = true) {
        msgPanel.SetActive(true);

        // In skip mode the panel was activated just above. It is closed again only when
        // closeMsgPanel asks for it, and no text or face is changed.
        if (App.instance.skipMsg) {
            if (closeMsgPanel) {
                msgPanel.SetActive(false);
            }
            yield break;
        }

        if (kao != null) {
            face.sprite = kao;
        }

        SyncFaceType(faceType);

        crntMsg = msg;
        time = 0;

        clicked = false;
        // The predicate runs once per frame, so time adds up deltaTime. After 0.1 s, for example,
        // floor(0.1 / 0.04) = 2 characters are shown. A click jumps to the full length, which ends
        // the wait.
        yield return new WaitWhile(() => {
            time += Time.deltaTime;
            int length = Mathf.FloorToInt(time / TIME_PER_CHAR);
            if (length > crntMsg.Length) { length = crntMsg.Length; }

            if (clicked) { length = crntMsg.Length; }
            msgComponent.text = crntMsg.Substring(0, length);

            return length < crntMsg.Length;
        });

        // Resets the flag so that the click that finished the typing does not also dismiss the
        // message. A second click is needed.
        clicked = false;
        yield return new WaitUntil(() => clicked);
        App.instance.PlaySE(App.instance.msgClickSE);

        if (closeMsgPanel) {
            msgPanel.SetActive(false);
        }
    }

    public void OnClickBtnFilter() {
        clicked = true;
    }


    /// <summary>
    /// A callback appended at the end of the sequence flips seqEnd when playback reaches it. The
    /// callback is added before Play so it sits after every tween already in seq.
    /// </summary>
    public IEnumerator Seq(Sequence seq) {
        seqEnd = false;

        seq.AppendCallback(() => {
            seqEnd = true;
        });
        seq.Play();

        yield return new WaitUntil(() => seqEnd);
    }


    /// <summary>
    /// Each child of options is a button slot. The first texts.Length slots get a label from their
    /// child named "Text" and a listener, and the remaining slots are hidden. Any texts beyond the
    /// child count are ignored.
    /// </summary>
    public IEnumerator Options(string[] texts) {
        options.gameObject.SetActive(true);

        for (int i = 0; i < options.childCount; i++) {
            var option = options.GetChild(i).GetComponent<RectTransform>();
            if (i < texts.Length) {
                option.gameObject.SetActive(true);
                option.Find("Text").GetComponent<Text>().text = texts[i];
                var btn = option.GetComponent<Button>();
                AddClickOptionListener(btn, i);
            }
            else {
                option.gameObject.SetActive(false);
            }
        }

        // Reset only after the listeners are attached. The wait ends when a listener writes a
        // non-negative index.
        selectedOptionIndex = -1;
        yield return new WaitWhile(() => selectedOptionIndex == -1);
        App.instance.PlaySE(App.instance.posiBtnSE);
    }

    /// <summary>
    /// Clearing first keeps listeners from piling up, because the same buttons are reused on every
    /// Options call. Taking index as a parameter gives each closure its own copy instead of sharing
    /// the for loop's single variable.
    /// </summary>
    void AddClickOptionListener(Button btn, int index) {
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => {
            options.gameObject.SetActive(false);
            selectedOptionIndex = index;
        });
    }

    /// <summary>
    /// Shows each sprite for dur seconds, in order. The last sprite stays on the image. An empty
    /// array returns at once.
    /// </summary>
    public IEnumerator Anim(Image image, Sprite[] sprites, float dur) {
        foreach (var sprite in sprites) {
            image.sprite = sprite;
            yield return new WaitForSeconds(dur);
        }
    }
    /// <summary>
    /// Swaps the novel filters for itemAlphaFilter while the panel is shown. It records itemDef on
    /// stageScreenMgr before the final GetItem call, resets the panel to its original Y, and scales
    /// it to 1 over 0.5 s. After a click it restores the filters, then shrinks the panel while
    /// moving it down before hiding it.
    /// </summary>
    public IEnumerator ShowGetItemPanel(ItemDef itemDef) {
        App.instance.PlaySE(App.instance.itemGetSE);

        itemAlphaFilter.SetActive(true);
        novelBtnFilter.SetActive(false);
        novelBgFilter.SetActive(false);
        stageScreenMgr.crntGettingItemDef = itemDef;

        var itemGetPanel = stageScreenMgr.itemGetPanel;
        stageScreenMgr.itemGetPanelImage.sprite = itemDef.sprite;
        itemGetPanel.anchoredPosition = new Vector2(itemGetPanel.anchoredPosition.x, stageScreenMgr.originalItemGetPanelY);
        itemGetPanel.gameObject.SetActive(true);

        yield return instance.Seq(DOTween.Sequence().Append(itemGetPanel.DOScale(1f, 0.5f)));

        getItemPanelClicked = false;
        yield return new WaitUntil(() => getItemPanelClicked);
        App.instance.PlaySE(App.instance.posiBtnSE);

        novelBtnFilter.SetActive(true);
        novelBgFilter.SetActive(true);
        itemAlphaFilter.SetActive(false);

        var seq = DOTween.Sequence();
        // Join on an empty sequence places both tweens at time 0, so the shrink and the move run
        // together for 0.5 s.
        seq.Join(itemGetPanel.DOScale(0f, 0.5f));
        // The target local Y is minus the screen height plus the panel height. For example, a
        // screen height of 1280 and a panel height of 400 give -880.
        seq.Join(itemGetPanel.DOLocalMoveY(-stageScreenMgr.GetComponent<RectTransform>().sizeDelta.y + itemGetPanel.sizeDelta.y, 0.5f));
        yield return instance.Seq(seq);
        itemGetPanel.gameObject.SetActive(false);

        stageScreenMgr.GetItem();
    }

    public void OnClickGetItemPanel() {
        getItemPanelClicked = true;
    }
    public void HideMsgPanel() {
        msgPanel.SetActive(false);
    }



    // ============================================================
    // 以下オープニング
    // ============================================================

    public IEnumerator Opening() {
        // Scripted scene. chara1 slides in, exchanges lines with chara2's face (maouKao, on the
        // right), and then leaves upward. Each step is awaited, so messages, animations and sounds
        // never overlap.
        App.instance.PlayBGM(App.instance.bossBGM);

        novelBgFilter.GetComponent<Image>().SetAlpha(1f);
        chara1.gameObject.SetActive(true);
        chara2.gameObject.SetActive(true);

        var chara1T = chara1.GetComponent<RectTransform>();
        var originalX = chara1T.anchoredPosition.x;
        // Parks chara1 one screen width to the left, so the 1 s move back to originalX slides it
        // in from off screen.
        chara1T.anchoredPosition = new Vector2(-GetComponent<RectTransform>().sizeDelta.x, chara1T.anchoredPosition.y);
        yield return new WaitForSeconds(0.5f);

        var seq = DOTween.Sequence();
        seq.Append(chara1T.DOLocalMoveX(originalX, 1));
        yield return Seq(seq);
        yield return Msg("魔王･･･やっとここまでたどり着いたぞ！！お前を倒す！！うぉおーー！！", yuushaKao, FaceType.Left);
        yield return Msg("あ、勇者きたんだ･･･お疲れ様だな。", maouKao, FaceType.Right);

        yield return new WaitForSeconds(0.1f);
        seq = DOTween.Sequence();
        // A 0.2 s InExpo move to x 34, then a sound, then novelBtnFilter's image fades in over 1
        // s, holds 0.5 s, and fades out over 1.25 s. Seq waits all 2.95 s.
        seq.Append(chara1T.DOLocalMoveX(34, 0.2f).SetEase(Ease.InExpo));
        seq.AppendCallback(() => {
            App.instance.PlaySE(App.instance.kengaOretatokiSE);
        });
        seq.Append(novelBtnFilter.GetComponent<Image>().DOFade(1, 1));
        seq.AppendInterval(0.5f);
        seq.Append(novelBtnFilter.GetComponent<Image>().DOFade(0, 1.25f));
        yield return Seq(seq);
        seq = DOTween.Sequence();
        seq.Append(chara1T.DOLocalMoveX(originalX, 1));
        yield return Seq(seq);

        App.instance.PlaySE(App.instance.manukeSE);

        yield return Msg("せ、聖剣が折れちゃった･･･！？", yuushaKao, FaceType.Left);
        yield return Msg("よわっ･･･よくそんなんでここまでこれたな。", maouKao, FaceType.Right);

        seq = DOTween.Sequence().JumpTwice(chara1T);
        yield return Seq(seq);

        yield return Msg("･･･よわくねぇ！！み、見てろよ！必ずお前を倒せる剣を見つけてきてやる！！", yuushaKao, FaceType.Left);
        yield return Msg("剣頼みかよ･･･なさけない勇者だなぁ。", maouKao, FaceType.Right);

        seq = DOTween.Sequence().JumpTwice(chara1T);
        yield return Seq(seq);

        yield return Msg("うるせぇ！お前だってなんか強そうな鎧とか着てるじゃねぇか！", yuushaKao, FaceType.Left);
        yield return Msg("武器否定するならそれ脱げや！", yuushaKao, FaceType.Left);
        yield return Msg("まぁ、ちょっと落ち着け、そんなに儂を倒したいなら倒させてやってもいいぞ。", maouKao, FaceType.Right);

        // Paired calls to ScaleXY with opposite signs (+0.05 then -0.05, +0.1 then -0.1) return
        // chara1 to its starting scale.
        seq = DOTween.Sequence().ScaleXY(chara1T, 0.05f);
        yield return Seq(seq);

        yield return Msg("なんだと！？", yuushaKao, FaceType.Left);

        seq = DOTween.Sequence().ScaleXY(chara1T, -0.05f);
        yield return Seq(seq);

        yield return Msg("その代わり、儂が与える試練を乗り越えられたらな、試練やるか？", maouKao, FaceType.Right);

        seq = DOTween.Sequence().ScaleXY(chara1T, 0.1f);
        yield return Seq(seq);

        yield return Msg("やる！！やるやるぅ！", yuushaKao, FaceType.Left);

        seq = DOTween.Sequence().ScaleXY(chara1T, -0.1f);
        yield return Seq(seq);
        yield return Msg("よしよし、じゃあ今から魔法をかけて試練の世界へ飛ばすから、", maouKao, FaceType.Right);
        yield return Msg("見事儂を倒せる聖剣達を集めてくるが良い。", maouKao, FaceType.Right);

        seq = DOTween.Sequence().JumpTwice(chara1T);
        yield return Seq(seq);

        yield return Msg("うぉおお！！！俺はやるぜぇ！！！", yuushaKao, FaceType.Left);

        yield return new WaitForSeconds(0.2f);
        App.instance.PlaySE(App.instance.ruraSE);
        yield return new WaitForSeconds(0.05f);

        seq = DOTween.Sequence();
        // An absolute local Y of 900 with OutExpo easing sends chara1 upward, out of the scene.
        seq.Append(chara1T.DOLocalMoveY(900, 1).SetEase(Ease.OutExpo));
        yield return Seq(seq);

        yield return new WaitForSeconds(1.2f);
        yield return Msg("あいつ･･･儂の言うこと素直に信じすぎだろ･･･", maouKao, FaceType.Right);
        yield return new WaitForSeconds(1);
        // Only reached when the whole scene has played. If the coroutine is stopped early, this
        // call does not run.
        App.instance.SaveOpMita();
    }


    /// <summary>
    /// Fades the whole screen out over 1 s, then does the same reset as ResetOp. Alpha is set back
    /// to 1 after the object is deactivated, so the next activation is visible.
    /// </summary>
    public IEnumerator FadeResetOp() {
        var c = GetComponent<CanvasGroup>();
        yield return Seq(DOTween.Sequence().Append(c.DOFade(0, 1)));

        // Puts chara1 back at a fixed position, undoing the moves Opening made, such as the final
        // move to y 900.
        chara1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-158, 105);

        gameObject.SetActive(false);
        novelBgFilter.GetComponent<Image>().SetAlpha(0);
        c.alpha = 1;
        chara1.gameObject.SetActive(false);
        chara2.gameObject.SetActive(false);
    }

    /// <summary>
    /// The same reset as FadeResetOp, but immediate, with no fade.
    /// </summary>
    public void ResetOp() {
        GetComponent<CanvasGroup>().alpha = 1;
        chara1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-158, 105);

        gameObject.SetActive(false);
        novelBgFilter.GetComponent<Image>().SetAlpha(0);
        chara1.gameObject.SetActive(false);
        chara2.gameObject.SetActive(false);
    }
}

/// <summary>
/// Extension helpers that append tweens to a sequence and return that same sequence, so the caller
/// can chain them or pass it to Seq.
/// </summary>
public static class SequenceEx {
    /// <summary>
    /// Four linear relative moves of +30, -30, +30 and -30, each 0.1 s, make two hops over 0.4 s
    /// with no net change in Y.
    /// </summary>
    public static Sequence JumpTwice(this Sequence seq, RectTransform target) {
        seq.Append(target.DOLocalMoveY(30, 0.1f).SetRelative(true).SetEase(Ease.Linear));
        seq.Append(target.DOLocalMoveY(-30, 0.1f).SetRelative(true).SetEase(Ease.Linear));
        seq.Append(target.DOLocalMoveY(30, 0.1f).SetRelative(true).SetEase(Ease.Linear));
        seq.Append(target.DOLocalMoveY(-30, 0.1f).SetRelative(true).SetEase(Ease.Linear));
        return seq;
    }

    /// <summary>
    /// X is appended and Y is joined to it, so both axes change together over 0.1 s. Because the
    /// change is relative, relativeScale is added to the current scale, and the opposite value
    /// undoes it.
    /// </summary>
    public static Sequence ScaleXY(this Sequence seq, RectTransform target, float relativeScale) {
        seq.Append(target.DOScaleX(relativeScale, 0.1f).SetRelative());
        seq.Join(target.DOScaleY(relativeScale, 0.1f).SetRelative());
        return seq;
    }
}
