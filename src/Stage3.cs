/*
 * Runs a follow-up slime stage in which paint is replaced by dokukesi from the bukiya. Dropping
 * dokukesi on a poison slime marks it in slimePainteds, and clicking a marked slime cuts it down.
 * Coins picked up from the map are dropped on the bukiya. From the third coin on, a two-way choice
 * appears. The first option shows bukiyaSeiken, and clicking it grants niseSeikenDef and runs the
 * NISE_SEIKEN game over. The second option sets boughtDokukesi and grants another dokukesi. Only
 * then does dropping dokukesi on the girl heal her, and clicking her afterwards reveals the
 * seiken. OnEnable resets every counter and flag each time the stage is shown.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage3 : Stage
{
    public ItemDef dokukesiDef;
    public ItemDef coinDef;
    public ItemDef niseSeikenDef;
    public Sprite attackedSlimeSprite;
    public Sprite normalSlimeSprite;
    public Sprite gedokuSlimeSprite;
    public GameObject bukiyaCoin;
    public GameObject seiken;
    public Sprite normalGirlSprite;

    // 毒状態の女騎士
    public Sprite poisonGirlSprite;
    public Sprite dokuSlimeKao;
    public Sprite yuushaKao;
    public Sprite girlKao;
    public Sprite naottaGirlKao;
    public Sprite bukiyaKao;
    public Sprite[] slashes;
    public Sprite[] heals;

    public Image girl;
    public Image bukiyaSeiken;

    /// <summary>
    /// Set only by picking the second option at the bukiya. It decides whether a dokukesi drop on
    /// the girl heals her and whether clicking her plays dialogue.
    /// </summary>
    private bool boughtDokukesi;

    /// <summary>
    /// Lets ClickBukiya hand out the first dokukesi only once per run.
    /// </summary>
    private bool dokukesiGot;

    bool healGirl = false;

    bool showedSword = false;

    /// <summary>
    /// Number of slimes treated with dokukesi; compared with slimeNum to decide when UseItem is
    /// passed true.
    /// </summary>
    int healPoisonNum = 0;

    /// <summary>
    /// Coins handed to the bukiya this run; the shop choice opens once it reaches 3.
    /// </summary>
    private int consumedCoin;

    // マップ上の毒スライムの数
    int slimeNum = 0;

    Dictionary<int, bool> slimePainteds = new Dictionary<int, bool>();

    /// <summary>
    /// Performs the same scene walk as a full reset: it reactivates children, restores alpha except
    /// on TapArea, counts PoisonSlime objects and gives them the normal sprite. It then clears the
    /// shop, girl and sword state.
    /// </summary>
    private void OnEnable()
    {
        slimeNum = 0;

        Transform content = transform.GetChild(0);
        for (int i = 0; i < content.childCount; i++)
        {
            var child = content.GetChild(i);
            child.gameObject.SetActive(true);
            var img = child.GetComponent<Image>();
            if (img != null && img.name != "TapArea")
            {
                Globals.SetAlpha(img, 1);
            }

            if (child.name == "PoisonSlime")
            {
                slimeNum++;
                child.GetComponent<Image>().sprite = normalSlimeSprite;
            }
        }

        bukiyaSeiken.gameObject.SetActive(false);
        Globals.SetAlpha(bukiyaSeiken, 0);
        healGirl = false;
        showedSword = false;

        girl.sprite = poisonGirlSprite;

        boughtDokukesi = false;
        healPoisonNum = 0;
        consumedCoin = 0;

        bukiyaCoin.SetActive(false);
        seiken.SetActive(false);
        // Both swords start inactive and fully transparent so that their later DOFade to 1 is
        // visible.
        Globals.SetAlpha(seiken.GetComponent<Image>(), 0);
        dokukesiGot = false;
        slimePainteds.Clear();
    }

    /// <summary>
    /// Plays the two opening lines when the stage starts, by handing Op to Novel.
    /// </summary>
    public override void OnStart()
    {
        Novel(Op());
    }

    IEnumerator Op()
    {
        yield return Msg("ペンキ対策はしてきたぜ。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("そもそもペンキかけるので毒が無効化になること自体がおかしかったし、何かほかの手段を探すか。", yuushaKao, NewNovelScreenMgr.FaceType.Left);

        yield break;
    }

    IEnumerator ClickPoisonSlime(Image slime)
    {
        var id = slime.gameObject.GetInstanceID();
        // Only a slime marked by DropPoisonSlime can be killed; touching any other one runs the
        // poison flash and the SLIME_POISON ending.
        if (slimePainteds.ContainsKey(id) && slimePainteds[id] == true)
        {
            yield return KillSlime(slime);
            yield break;
        }

        App.instance.PlaySE(App.instance.poisonSE);
        Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
        filterImage.gameObject.SetActive(true);
        filterImage.color = new Color32(0, 128, 0, 255);

        var seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(0.4f, 0.25f));
        // Joined, so the shake runs at the same time as the 0.25s fade-in; the 0.7s fade-out is
        // appended after both.
        seq.Join(GetComponent<RectTransform>().DOShakePosition(0.5f, 20f, 10, 90f, false, true));

        seq.Append(filterImage.DOFade(0f, 0.7f));

        yield return Seq(seq);

        filterImage.gameObject.SetActive(false);

        yield return Msg("毒があるから直接触れたら毒で死ぬぜ。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);

        yield return stageScreenMgr.GoToEnd(Ends.EndType.SLIME_POISON);
    }

    public void OnClickPoisonSlime(Image slime)
    {
        Novel(ClickPoisonSlime(slime));
    }

    IEnumerator ClickGirl()
    {
        // The checks run in a fixed order: the sword has already been shown, then the girl has
        // been healed, then the dokukesi has been bought. Before healing, a bought dokukesi makes
        // clicks silent; otherwise the two poisoned lines play.
        if (showedSword) yield break;
        if (healGirl)
        {
            showedSword = true;
            App.instance.PlayBGM(App.instance.kaiketuBGM);

            yield return Msg("まったく・・・きみは馬鹿者だな。お金がなければ、聖剣を買えないだろうに。", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("だが、たまたま運がよかったね。実はさっき、この聖剣が風に飛ばされてきたんだ。", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);

            // 聖剣を出す
            var seq = DOTween.Sequence();
            // The seiken is activated inside the sequence, just before its 1 second fade-in
            // starts.
            seq.AppendCallback(() => { seiken.SetActive(true); });
            seq.Append(seiken.GetComponent<Image>().DOFade(1, 1f));

            yield return Seq(seq);
            yield break;
        }
        if (boughtDokukesi) yield break;

        yield return Msg("またお前かと思ったか・・・？", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("自分でも情けないよ、悪いが今回は聖剣は持ってないんだ。", girlKao, NewNovelScreenMgr.FaceType.Right);
    }

    public void OnClickGirl()
    {
        Novel(ClickGirl());
    }

    IEnumerator DropGirl()
    {
        // UseItem gets true only after the dokukesi has been bought. Before that, a drop only
        // plays the refusal dialogue and the girl stays poisoned.
        var consume = boughtDokukesi == true;
        var dokukesi = stageScreenMgr.UseItem(dokukesiDef.itemName, consume);
        if (dokukesi == false) yield break;

        if (boughtDokukesi == false)
        {
            yield return Msg("なに？毒消し草をもってきてくれたのか・・・", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("だが、それがなければ毒スライムを倒したお金で聖剣をもらえないだろう。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("魔王を倒すためならこの命、惜しくはない。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("私のことは気にせず、君は指命を果たすのだ。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield break;
        }

        App.instance.PlaySE(App.instance.kaifukuSE);
        girl.sprite = normalGirlSprite;
        var heal = girl.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);
        healGirl = true;
    }

    public void OnDropGirl()
    {
        Novel(DropGirl());
    }

    public void OnDropPoisonSlime(Image slime)
    {
        Novel(DropPoisonSlime(slime));
    }

    IEnumerator DropPoisonSlime(Image slime)
    {
        var id = slime.gameObject.GetInstanceID();
        // A slime that is already marked is skipped before UseItem is called.
        if (slimePainteds.ContainsKey(id) && slimePainteds[id] == true) yield break;

        var consumeItem = false;
        // The flag is true only for the last untreated slime. With slimeNum 3, treatments at
        // healPoisonNum 0 and 1 pass false, and the one at 2 passes true.
        if (healPoisonNum == slimeNum - 1)
        {
            // 最後の一つだったら消費する。
            consumeItem = true;
        }

        var dokukesi = stageScreenMgr.UseItem(dokukesiDef.itemName, consumeItem);
        if (dokukesi == false) yield break;

        App.instance.PlaySE(App.instance.kaifukuSE);
        slime.sprite = gedokuSlimeSprite;
        var heal = slime.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);
        // Both the count and the mark are set after the heal animation, so the slime becomes
        // killable only once it has finished.
        healPoisonNum++;
        slimePainteds[id] = true;
    }

    /// <summary>
    /// Unlike the treatment step, killing touches no counter; the slime fades over 0.5s and is then
    /// deactivated.
    /// </summary>
    IEnumerator KillSlime(Image slime)
    {
        App.instance.PlaySE(App.instance.kendeKiruSE);
        slime.sprite = attackedSlimeSprite;

        var slash = slime.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);

        yield return Anim(slash, slashes, 0.02f);

        slash.gameObject.SetActive(false);

        var seq = DOTween.Sequence();
        seq.Append(slime.DOFade(0, 0.5f));
        seq.AppendCallback(() => { slime.gameObject.SetActive(false); });

        yield return Seq(seq);
    }

    IEnumerator ClickBukiya()
    {
        // The first click gives the dokukesi; the flag makes later clicks silent.
        if (dokukesiGot) yield break;

        dokukesiGot = true;
        yield return Msg("毒スライム倒してお金持ってきたら聖剣？売ってやるよ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("ほれ、これを使えば毒が効かなくなるぞ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);

        yield return GetItem(dokukesiDef);
    }

    public void OnClickBukiya()
    {
        Novel(ClickBukiya());
    }

    IEnumerator DropBukiya()
    {
        // Each successful coin drop raises consumedCoin by one and shows bukiyaCoin for 0.25s
        // before a 0.75s fade-out.
        var useCoin = stageScreenMgr.UseItem(coinDef.itemName, true);
        if (useCoin == false) yield break;

        consumedCoin++;

        bukiyaCoin.SetActive(true);
        var coinImage = bukiyaCoin.GetComponent<Image>();
        Globals.SetAlpha(coinImage, 1);

        var seq = DOTween.Sequence();
        seq.AppendInterval(0.25f);
        seq.Append(coinImage.DOFade(0, 0.75f));
        seq.AppendCallback(() => { bukiyaCoin.SetActive(false); });

        yield return Seq(seq);

        // The test is >= 3 rather than == 3, so every coin after the third opens the choice again.
        if (consumedCoin >= 3)
        {
            yield return Msg("よくやったな、聖剣を売ってやってもいいが、なんだったら毒消し草をもう一つくれてやってもいいぜ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, false);
            yield return Options("聖剣", "毒消し草");
            // Clears the message panel once Options returns, before acting on the selection.
            HideMsgPanel();

            // Index 0 is the first option passed to Options and 1 is the second.
            if (selectedOptionIndex == 0)
            {
                // Activates bukiyaSeiken, then fades it in over 1s.
                var seq2 = DOTween.Sequence().AppendCallback(() => { bukiyaSeiken.gameObject.SetActive(true); }).Append(bukiyaSeiken.DOFade(1, 1f));

                yield return Seq(seq2);
            }
            else if (selectedOptionIndex == 1)
            {
                boughtDokukesi = true;
                yield return GetItem(dokukesiDef);
            }
        }
    }

    public void OnDropBukiya()
    {
        Novel(DropBukiya());
    }

    IEnumerator GameOverBukiyaSeiken()
    {
        yield return Msg("聖剣は偽物だった。");
        yield return Msg("そして道を通ると女騎士が静かに息絶えていた。");
    }

    IEnumerator ClickBukiyaSeiken()
    {
        // Hides the shop sword and grants niseSeikenDef before BlackoutGameOver runs the
        // NISE_SEIKEN ending with the two closing lines from GameOverBukiyaSeiken.
        bukiyaSeiken.gameObject.SetActive(false);
        yield return GetItem(niseSeikenDef);

        yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.NISE_SEIKEN, GameOverBukiyaSeiken());
    }

    public void OnClickBukiyaSeiken()
    {
        Novel(ClickBukiyaSeiken());
    }

    IEnumerator ClickCoin(GameObject coin)
    {
        // Deactivates the clicked coin so that each coin object grants coinDef only once.
        coin.SetActive(false);

        yield return GetItem(coinDef);
    }

    public void OnClickCoin(GameObject coin)
    {
        Novel(ClickCoin(coin));
    }
}
