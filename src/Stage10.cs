/*
 * Runs the gate stage. The knight, once recruited through ClickOnnaKishi, becomes an item.
 * Dropping that item on the gatekeeper opens a series of choices. Only the path "色仕掛け" followed by
 * "姫様と結婚…" defeats the gatekeeper and sets monbanTaoshita. The other paths end in GoToEnd or
 * BlackoutGameOver. OnClickMon clears the stage only after that flag is set. OnEnable restores the
 * knight, the visible gatekeeper and the flag on each enable.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// 女騎士ゲットステージ
public class Stage10 : Stage {
    public GameObject onnnaKishi;
    public RectTransform monban;
    public ItemDef onnnaKishidef;
    /// <summary>
    /// Set only at the very end of the winning branch of DropMonban, and read by OnClickMon.
    /// </summary>
    bool monbanTaoshita;
    public Sprite monbanKao, girlKao, yuushaKao;
    public Sprite[] slashSprites;
    public RectTransform slashRoot;

    void OnEnable() {
        onnnaKishi.SetActive(true);
        monban.gameObject.SetActive(true);
        // Makes the gatekeeper fully opaque again after the fade-out in DropMonban.
        Globals.SetAlpha(monban.GetComponent<Image>(), 1f);
        monbanTaoshita = false;
    }

    // 門番タッチ
    public void OnClickMonban() {
        Novel(ClickMonban());
    }

    IEnumerator ClickMonban() {
        yield return Msg("こから先はとおさんぞ･･･？", monbanKao, NewNovelScreenMgr.FaceType.Right);
    }

    // 門番にドロップ
    public void OnDropMonban() {
        Novel(DropMonban());
    }

    IEnumerator DropMonban() {
        // Nothing happens unless UseItem returns true.
        bool use = stageScreenMgr.UseItem(onnnaKishidef.itemName, false);
        if (!use) yield break;
        // selectedOptionIndex holds the position of the chosen string: 0 for the first option and
        // 1 for the second.
        yield return Options("女騎士と門番を戦わせる", "女騎士に色仕掛けさせる");
        if (selectedOptionIndex == 0) {
            yield return new WaitForSeconds(0.25f);
            yield return Msg("フン、パコパコハンマー！", monbanKao, NewNovelScreenMgr.FaceType.Right);
            App.instance.PlaySE(App.instance.naguruSE);
            // Unlike the shakes in the other handlers, this one is wrapped in a sequence and
            // awaited, so the next line waits the full second.
            yield return Seq(DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)));
            yield return Msg("くっ！こいつ馬鹿みたいな顔なのに強い！！", girlKao, NewNovelScreenMgr.FaceType.Left);
            yield return Msg("ぐふふっ、負けた相手がどうなるかわかってるだろうなぁ。", monbanKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("くっころなのか！？", girlKao, NewNovelScreenMgr.FaceType.Left);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.kUKKORO);
        } else {
            yield return Msg("なにっ！？なぜ私がそんなことを･･･！！", girlKao, NewNovelScreenMgr.FaceType.Left);
            // In every place where a message passes the extra false argument, Options follows it
            // directly and HideMsgPanel follows the choice.
            yield return Msg("くっ！勇者覚えてろよ！魔王を倒したら責任とってもらうからな！", girlKao, NewNovelScreenMgr.FaceType.Left, false);
            yield return Options("わかった", "魔王倒したら姫様と結婚する約束がある");
            HideMsgPanel();
            if (selectedOptionIndex == 0) {
                yield return Msg("くっ、二人の幸せの未来のためならば･･･！", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("さぁ、門番め、好きにするが良い！", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("あの俺･･･どっちかっていうと勇者の方が好みなんだよね。", monbanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("あぁああ！！！俺は逃げる！！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.MONBAN_KONOMI);
            } else {
                yield return Msg("そうだったのか･･･いや気にするな。", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("くっ、うぉおお！！いきおくれ女騎士アタック！！", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return new WaitForSeconds(0.4f);
                Sequence seq = DOTween.Sequence();
                // Appends a 1.5-second shake and then a 0.5-second shake, for 2 seconds in total.
                // The sequence is not awaited, so the slash passes below run while the gatekeeper
                // shakes.
                seq.Append(monban.DOShakePosition(1.5f, 50f, 10, 90f, false, false)).Play();
                seq.Append(monban.DOShakePosition(0.5f, 50f, 10, 90f, false, true)).Play();
                // Four passes over the children run forward, backward, forward and backward. Each
                // slash starts its own coroutine and is not awaited, with a 0.04-second stagger
                // between starts, so several overlap. With 5 children this is 20 starts, or 0.8
                // seconds. The last child of one pass is slashed again at the start of the next
                // pass.
                for (int i = 0; i < slashRoot.childCount; i++) {
                    Image slash = slashRoot.GetChild(i).GetComponent<Image>();
                    StartCoroutine(Slash(slash));
                    yield return new WaitForSeconds(0.04f);
                }
                for (int i = slashRoot.childCount - 1; i >= 0; i--) {
                    Image slash = slashRoot.GetChild(i).GetComponent<Image>();
                    StartCoroutine(Slash(slash));
                    yield return new WaitForSeconds(0.04f);
                }
                for (int i = 0; i < slashRoot.childCount; i++) {
                    Image slash = slashRoot.GetChild(i).GetComponent<Image>();
                    StartCoroutine(Slash(slash));
                    yield return new WaitForSeconds(0.04f);
                }
                for (int i = slashRoot.childCount - 1; i >= 0; i--) {
                    Image slash = slashRoot.GetChild(i).GetComponent<Image>();
                    StartCoroutine(Slash(slash));
                    yield return new WaitForSeconds(0.04f);
                }
                yield return new WaitForSeconds(1f);
                yield return Msg("ぐおぉおお、やられた･･･", monbanKao, NewNovelScreenMgr.FaceType.Right);
                seq = DOTween.Sequence();
                seq.Append(monban.GetComponent<Image>().DOFade(0f, 1f));
                // Deactivated after the 1-second fade, so the gatekeeper disappears only once it
                // is fully transparent.
                seq.AppendCallback(delegate {
                    monban.gameObject.SetActive(false);
                });
                yield return Seq(seq);
                // Stops the music before the victory sound and restarts with a different BGM after
                // the message and a 0.5-second pause.
                App.instance.StopBGM();
                App.instance.PlaySE(App.instance.taositaSE);
                yield return Msg("門番を倒した！");
                yield return new WaitForSeconds(0.5f);
                App.instance.PlayBGM(App.instance.hanyouBGM);
                yield return Msg("女騎士すごいね。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("ふっ、この私にかかればこの程度のことは。", girlKao, NewNovelScreenMgr.FaceType.Right);
                monbanTaoshita = true;
            }
        }
    }

    /// <summary>
    /// Shows the image, plays the sword sound and the slashSprites animation, then hides the image
    /// again. DropMonban starts many of these at once.
    /// </summary>
    IEnumerator Slash(Image slash) {
        slash.gameObject.SetActive(true);
        App.instance.PlaySE(App.instance.kendeKiruSE);
        yield return Anim(slash, slashSprites, 0.02f);        
        slash.gameObject.SetActive(false);
    }


    // 女騎士をタッチ
    public void OnClickOnnaKishi() {
        Novel(ClickOnnaKishi());
    }

    IEnumerator ClickOnnaKishi() {
        yield return Msg("勇者･･･！ついに君もここまでたどり着いたのか。", girlKao, NewNovelScreenMgr.FaceType.Right, false);
        yield return Options("なんでここにいるんだ？", "俺と結婚してくれ");
        HideMsgPanel();
        // Index 1 is the marriage proposal. Any other choice takes the recruit branch, which hides
        // the knight and grants onnnaKishidef, the item that DropMonban consumes.
        if (selectedOptionIndex == 1) {
            yield return Msg("な、なにぃ･･･？", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("ま、まさか勇者が私のことをそんなに好きだったとは･･･", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("ふつつか者ですが、よろしくお願いします。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.MONBAN_KEKKON, GameOverKekkon());
        } else {
            yield return Msg("私の目的も魔王討伐だからだ！勇者よ、手を貸すぞ！！", girlKao, NewNovelScreenMgr.FaceType.Right);
            onnnaKishi.SetActive(false);
            yield return GetItem(onnnaKishidef);
        }
    }

    IEnumerator GameOverKekkon() {
        yield return Msg("勇者は女騎士と結婚して幸せになったそうな。");
    }

    // ステージボタン
    public void OnClickMon() {
        // Clicks are ignored until the gatekeeper has been defeated.
        if (!monbanTaoshita) return;
        stageScreenMgr.StageClear();
    }
}
