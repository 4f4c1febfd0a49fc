/*
 * Provides the base component that individual stages extend: they override OnStart and OnView and
 * script their events as coroutines built from these helpers. Each helper activates the
 * NewNovelScreenMgr singleton's GameObject before delegating to it. Novel wraps a whole script so
 * that the novel screen is switched off again once the script ends. BlackoutGameOver fades to
 * black, plays a caller-supplied coroutine, then hands control to StageScreenMgr.GoToEnd.
 */
using UnityEngine;
using System.Collections;

using DG.Tweening;

public class Stage : MonoBehaviour
{
    public StageScreenMgr stageScreenMgr;

    /// <summary>
    /// Called by StageScreenMgr.StartStage once the stage has been enabled; the default does
    /// nothing.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    /// Called by StageScreenMgr after a left or right slide finishes, with the zero-based index of
    /// the view now shown.
    /// </summary>
    public virtual void OnView(int index)
    {
    }

    protected void Novel(IEnumerator coroutine)
    {
        // The coroutine runs on this component, so Unity stops it if the stage's GameObject is
        // deactivated.
        StartCoroutine(_Novel(coroutine));
    }

    IEnumerator _Novel(IEnumerator coroutine)
    {
        // Yielding the script runs it to completion, nested coroutines included, before the novel
        // screen is hidden.
        yield return coroutine;
        NewNovelScreenMgr.instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// メッセージを表示するだけ
    /// </summary>
    protected void MsgNovel(string msg, Sprite kao, NewNovelScreenMgr.FaceType faceType = NewNovelScreenMgr.FaceType.Right)
    {
        Novel(Msg(msg, kao, faceType));
    }

    protected void MsgNovel(Sprite kao, NewNovelScreenMgr.FaceType faceType = NewNovelScreenMgr.FaceType.Right, params string[] msgs)
    {
        // Shows each message in turn, each waiting until it finishes, all with the same face
        // sprite and side.
        Novel(_MsgNovel(faceType, kao, msgs));
    }

    IEnumerator _MsgNovel(NewNovelScreenMgr.FaceType faceType, Sprite kao, string[] msgs)
    {
        foreach (var msg in msgs)
        {
            yield return Msg(msg, kao, faceType);
        }
    }

    protected IEnumerator Msg(string msg, Sprite kao = null, NewNovelScreenMgr.FaceType faceType = NewNovelScreenMgr.FaceType.Right, bool autoProceed = true)
    {
        NewNovelScreenMgr.instance.gameObject.SetActive(true);
        yield return NewNovelScreenMgr.instance.Msg(msg, kao, faceType, autoProceed);
    }

    /// <summary>
    /// DOTweenのシーケンスを待つだけ
    /// </summary>
    protected IEnumerator Seq(Sequence seq)
    {
        NewNovelScreenMgr.instance.gameObject.SetActive(true);
        // Msg yields the manager's enumerator directly, while this one starts it as a separate
        // coroutine; either way the caller waits until it ends.
        yield return StartCoroutine(NewNovelScreenMgr.instance.Seq(seq));
    }

    protected IEnumerator Anim(UnityEngine.UI.Image image, Sprite[] sprites, float dur)
    {
        NewNovelScreenMgr.instance.gameObject.SetActive(true);
        yield return StartCoroutine(NewNovelScreenMgr.instance.Anim(image, sprites, dur));
    }

    protected IEnumerator Options(params string[] texts)
    {
        NewNovelScreenMgr.instance.gameObject.SetActive(true);
        yield return StartCoroutine(NewNovelScreenMgr.instance.Options(texts));
    }

    protected int selectedOptionIndex
    {
        get
        {
            // Meaningful only after an Options coroutine has completed.
            return NewNovelScreenMgr.instance.selectedOptionIndex;
        }
    }

    protected void HideMsgPanel()
    {
        NewNovelScreenMgr.instance.msgPanel.SetActive(false);
    }

    protected IEnumerator GetItem(ItemDef itemDef)
    {
        NewNovelScreenMgr.instance.gameObject.SetActive(true);
        yield return NewNovelScreenMgr.instance.ShowGetItemPanel(itemDef);
    }

    public IEnumerator BlackoutGameOver(StageScreenMgr stageScreenMgr, Ends.EndType endType, IEnumerator callback)
    {
        // Timeline: the alpha filter fades from transparent to opaque black over 2 s, then holds
        // for 0.5 s, so the BGM switch happens 2.5 s in.
        App.instance.StopBGM();
        var filterImage = stageScreenMgr.alphaFilter.GetComponent<UnityEngine.UI.Image>();
        NewNovelScreenMgr.instance.HideMsgPanel();
        filterImage.gameObject.SetActive(true);
        filterImage.color = new Color32(0, 0, 0, 0);
        var seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(1, 2f));
        seq.AppendInterval(0.5f);
        yield return NewNovelScreenMgr.instance.Seq(seq);
        App.instance.PlayBGM(App.instance.sabisiiMuraBGM);

        yield return callback;

        NewNovelScreenMgr.instance.HideMsgPanel();
        
        // Passes false so GoToEnd skips fading in the game-over backdrop and the black filter
        // stays behind the result screen.
        yield return stageScreenMgr.GoToEnd(endType, false);
    }
}
