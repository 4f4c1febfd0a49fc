/*
 * Runs the treasure-room stage. OnStart plays a short opening dialogue, and OnEnable reshows the
 * sword object. Touching the sword leads to three outcomes from two choices. Fighting goes to
 * BlackoutGameOver. Persuading and then choosing "そうだよー" goes to the USO ending. Persuading and
 * then choosing "え？" hides the sword, grants makenDef and clears the stage. No other state is
 * kept.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// ワイバーンステージ
public class Stage11 : Stage {
    /// <summary>
    /// Hidden when it is handed over in ClickMaken, and reactivated by OnEnable, so a replay starts
    /// with the sword visible.
    /// </summary>
    public GameObject maken;
    public ItemDef makenDef;
    public Sprite waibanKao, yuushaKao, girlKao;

    public override void OnStart() {
        Novel(Op());
    }

    void OnEnable() {
        maken.SetActive(true);
    }

    IEnumerator Op() {
        yield return Msg("ここは宝物庫？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
        yield return Msg("入り口はいってすぐにこんな場所があるとは･･･魔王というのは馬鹿なのか？", girlKao, NewNovelScreenMgr.FaceType.Left);
    }

    // ワイバーンタッチ
    public void OnClickWaiban() {
        Novel(ClickWaiban());
    }

    IEnumerator ClickWaiban() {
        yield return Msg("ここは宝物庫じゃ･･･お金が欲しいだけの勇者ならここで立ち去っていくだろう。", waibanKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("まぁ、もっていっても魔王の城から手に入れたいわくつきの財宝など買い取ってくれる商人はいないがな。", waibanKao, NewNovelScreenMgr.FaceType.Right);
    }

    // 魔剣タッチ
    public void OnClickMaken() {
        Novel(ClickMaken());
    }

    IEnumerator ClickMaken() {
        yield return Msg("それは魔剣パパス、魔王がご子息様の為に鍛えられた剣じゃ･･･", waibanKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("あの方がこの城に戻られるまで、それを守るのはこの儂の義務。", waibanKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("その剣をもっていくつもりなら･･･魔王騎士団団長であるこのワイバーンが相手になろう。", waibanKao, NewNovelScreenMgr.FaceType.Right, false);
        yield return Options("戦う", "説得する");
        // The panel is hidden after each choice that follows a message with the extra false
        // argument. The same pattern is used again after the second choice.
        HideMsgPanel();
        if (selectedOptionIndex == 0) {
            yield return Msg("ジジイに手をあげるのは気が引けるが、これも正義のためだ！！悪いが勝たせてもらうぜ！！", yuushaKao, NewNovelScreenMgr.FaceType.Right);
            // Passes the end type together with GameOverWaibanMakeru as the narration coroutine.
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.WAIBAN, GameOverWaibanMakeru());            
        } else {
            yield return Msg("もーう、なにぼけちゃってるのー。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
            yield return Msg("何？", waibanKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("おれだよ、おれ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
            yield return new WaitForSeconds(0.25f);
            yield return Msg("ま、まさかその声は･･･魔王様の息子であるハドラー坊ちゃま？", waibanKao, NewNovelScreenMgr.FaceType.Right, false);
            yield return Options("そうだよー", "え？");
            HideMsgPanel();
            if (selectedOptionIndex == 0) {
                // The shake is played without being awaited, so it runs during the angry lines
                // that follow.
                DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
                yield return Msg("この儂をたばかりおったな！！", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("ハドラーは儂の部下で一番失敗を繰り返してる奴の名前じゃ！！", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.USO);
            } else {
                yield return Msg("え？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("その反応は･･･、やはりカイン様なのですね･･･", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("まさかあなたとまた会えるとは･･･このワイバーンもはや悔いはありませぬ･･･", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("あなたを人間からお守りすることができなかったのは我が生涯で唯一の不覚でした。", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("そうなの？ま、まぁ気にすんなよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("ななんとお優しい言葉を･･･", waibanKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("あなたならばこの剣を持つ資格があります、さぁこれをもって魔王様の元へ行ってください。", waibanKao, NewNovelScreenMgr.FaceType.Right);
                // The scene object is hidden before GetItem, so the sword leaves the room as it
                // enters the inventory.
                maken.SetActive(false);
                yield return new WaitForSeconds(0.25f);
                yield return GetItem(makenDef);
                yield return new WaitForSeconds(0.5f);
                yield return Msg("勇者、さっきのはほんとなのか？", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("適当についた嘘に決まってるだろ･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("なんか心が痛むな･･･", girlKao, NewNovelScreenMgr.FaceType.Left);
                yield return Msg("俺もだよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
                // This branch is the only route in this stage that reaches StageClear.
                stageScreenMgr.StageClear();
            }
        }
    }

    /// <summary>
    /// Two lines of narration, handed to BlackoutGameOver by the fight branch.
    /// </summary>
    IEnumerator GameOverWaibanMakeru() {
        yield return Msg("ワイバーンと戦った勇者だったが、その剣の技術はすべて勇者を上回っていて、勇者にはなすすべもなかった。");
        yield return Msg("まるでこちらの動きをすべて知っているようだった。");        
    }
}
