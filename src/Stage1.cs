/*
 * Sets up and runs the opening stage. Each time the object is enabled, OnEnable restores the scene
 * and the three flags that the handlers share. Each public click or drop handler hands a coroutine
 * to Novel. Slimes are slashed and faded out, and coins become items. Touching the large slime
 * grows it and leads to an ending. Coins dropped on the merchant are counted, and the fourth one
 * shows the sword. The coin count, the drag hint flag and the sword flag all live in fields, so
 * their values carry over between handlers until the next enable.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// オープニングステージ
public class Stage1 : Stage {
    public ItemDef coinDef;
    public Sprite normalSlimeSprite;
    public Sprite attackedSlimeSprite;
    public Sprite yuushaKao, maouKao, slime1Kao, slime2Kao, bukiyaKao;    
    public Sprite[] slashes;
    public RectTransform maouSlime;
    /// <summary>
    /// Caches the scale seen on the first enable so that later enables can put it back.
    /// ClickMaouSlime scales maouSlime up to Vector3.one, so a replay would otherwise start at that
    /// grown size.
    /// </summary>
    Vector3? originalMaouSlimeScale = null;
    bool dragSetumei;
    public Image marchantCoin;
    int consumedCoin;
    public Image sword;
    bool showedSword;

    void OnEnable() {
        consumedCoin = 0;

        if (originalMaouSlimeScale == null) {
            originalMaouSlimeScale = maouSlime.localScale;
        } else {
            maouSlime.localScale = (Vector3)originalMaouSlimeScale;
        }

        // Every child under the first child of this object is reactivated and made fully opaque,
        // which undoes the hiding and fading done by the click handlers. An image named TapArea
        // keeps whatever alpha it already has.
        Transform root = transform.GetChild(0);
        for (int i = 0; i < root.childCount; i++) {
            var child = root.GetChild(i);
            child.gameObject.SetActive(true);
            Image image = child.GetComponent<Image>();
            if (image != null) {
                if (image.name != "TapArea") {
                    Globals.SetAlpha(image, 1f);
                }
            }

            // Undoes ClickSlime: the sprite goes back to normal and the Slash overlay is hidden
            // again.
            if (child.name == "Slime") {
                child.GetComponent<Image>().sprite = normalSlimeSprite;
                child.transform.Find("Slash").gameObject.SetActive(false);
            }
        }

        dragSetumei = false;

        sword.gameObject.SetActive(false);
        // Alpha starts at 0 so that the 1-second DOFade in DropAtMarchant fades the sword in from
        // fully transparent.
        Globals.SetAlpha(sword, 0f);
        showedSword = false;
    }

    public override void OnStart() {        
        Novel(Op());
    }

    // 開始会話
    IEnumerator Op() {
        yield return Msg("うぅん･･･ここはどこだ？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
        yield return Msg("勇者よ、そこは儂が魔法でつなげたこことは別の世界･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("おぬしはそこで儂を倒すための聖剣をみつけてくるのだ。", maouKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("見事すべての剣を見つけた暁にはその世界から脱出し、儂とまた相まみえるであろう。", maouKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("まじか･･･めっちゃ親切な説明ありがとう！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
        yield return Msg("どういたしまして･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
    }

    IEnumerator ClickSlime(GameObject slime) {        
        Image image = slime.GetComponent<Image>();
        image.sprite = attackedSlimeSprite;
        App.instance.PlaySE(App.instance.kendeKiruSE);
        Image slash = slime.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);
        // Plays the slashes sprites on the overlay with the 0.02 argument, and waits for this to
        // finish before the slime fades.
        yield return Anim(slash, slashes, 0.02f);
        slash.gameObject.SetActive(false);
        Sequence seq = DOTween.Sequence();
        seq.Append(image.DOFade(0f, 0.5f));
        yield return Seq(seq);
        // Deactivated only after the 0.5-second fade completes. OnEnable reactivates it.
        slime.SetActive(false);
    }

    // スライムをタッチした
    public void OnClickSlime(GameObject slime) {
        Novel(ClickSlime(slime));
    }

    IEnumerator ClickCoin(GameObject coin) {
        coin.gameObject.SetActive(false);
        yield return GetItem(coinDef);
        // The drag-and-drop hint is shown only for the first coin picked up since the last enable.
        if (!dragSetumei) {
            yield return Msg("アイテムはドラッグ・アンド・ドロップで使うことができるぞ。", maouKao, NewNovelScreenMgr.FaceType.Right);
            dragSetumei = true;
        }
    }

    // コインをタッチした
    public void OnClickCoin(GameObject coin) {
        Novel(ClickCoin(coin));
    }

    IEnumerator ClickMaouSlime() {
        yield return Msg("俺がただのスライムだと思ったか？", slime2Kao, NewNovelScreenMgr.FaceType.Right);
        yield return new WaitForSeconds(0.2f);
        Sequence seq = DOTween.Sequence();
        // Grows the slime from its cached starting scale to (1,1,1) over 0.5 seconds, and waits
        // for the growth before the sound and shake.
        seq.Append(maouSlime.DOScale(Vector3.one, 0.5f));
        yield return Seq(seq);
        App.instance.PlaySE(App.instance.naguruSE);
        // The shake is started but not awaited, so it plays underneath the next message.
        GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true).Play();

        yield return Msg("馬鹿め、俺のレベルは魔王を超えている！", slime2Kao, NewNovelScreenMgr.FaceType.Right);
        yield return stageScreenMgr.GoToEnd(Ends.EndType.SLIME_TUYOI);
    }

    // ラスボススライムをタッチ
    public void OnClickMaouSlime() {
        Novel(ClickMaouSlime());
    }

    IEnumerator ClickMarchant() {
        // Once the fourth coin has been paid, touching the merchant does nothing.
        if (showedSword) yield break;
        yield return Msg("お金持ってきたら聖剣売ってやるぜ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("何？勇者として魔王を倒すのに必要だって？", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("そんなの知るかよ。かね持ってこい、かねぇ！", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
    }

    // 武器屋をタッチ
    public void OnClickMarchant() {
        Novel(ClickMarchant());
    }

    IEnumerator DropAtMarchant() {
        // If UseItem returns false, the coroutine stops before anything changes, so only
        // successful uses are counted.
        bool used = stageScreenMgr.UseItem(coinDef.itemName, true);
        if (!used) yield break;
        consumedCoin++;
        Globals.SetAlpha(marchantCoin, 1f);        
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.25f);
        seq.Append(marchantCoin.DOFade(0f, 0.75f));
        // The callback runs at the end of the fade in both branches, because each branch awaits
        // seq.
        seq.AppendCallback(delegate {
            stageScreenMgr.SetEnabledTopLevelFilter(false);
        });

        // Only an exact count of 4 shows the sword. A fifth coin plays only the fade, because the
        // count is never reset here.
        if (consumedCoin == 4) {            
            // Set before the fade is awaited, so touching the merchant during the fade already
            // produces no dialogue.
            showedSword = true;
            yield return Seq(seq);
            yield return Msg("へへ、それでいいんだよ、ほれこの剣くれてやるよ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
            seq = DOTween.Sequence();
            // The sword is activated inside the sequence, so it appears at the start of its
            // 1-second fade from alpha 0.
            seq.AppendCallback(delegate {
                sword.gameObject.SetActive(true);
            });
            seq.Append(sword.DOFade(1f, 1f));
            yield return Seq(seq);
        } else {
            yield return Seq(seq);
        }
    }

    // 武器屋にアイテムをドロップ
    public void OnDropAtMarchant() {        
        Novel(DropAtMarchant());
    }
}
