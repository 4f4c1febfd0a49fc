/*
 * Runs a puzzle stage in which poison slimes kill the player on touch until paint is dropped on
 * them, after which a click cuts them down. Cutting down the last slime reveals the gedoku object,
 * which is picked up and dropped on the girl to heal her. OnEnable rebuilds all state from the
 * scene each time the stage is shown. Painted slimes are tracked by instance ID in slimePainteds,
 * and kills are counted against the slime count taken in OnEnable. The girl's click handler steps
 * through three states: she first hands out the paint once, then after healing she shows the
 * seiken once.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage2 : Stage
{
    public ItemDef paintDef;
    public ItemDef gedokuDef;
    public Sprite attackedSlimeSprite;
    public Sprite gedokuSlimeSprite;
    public Sprite normalSlimeSprite;
    public GameObject gedoku;

    /// <summary>
    /// Keeps the paint from being handed out more than once per run; OnEnable clears it and
    /// ClickGirl sets it just before GetItem.
    /// </summary>
    bool gotPaint = false;

    // 倒した毒スライムの数
    int beatenSlimeNum = 0;
    // マップ上の毒スライムの数
    int slimeNum = 0;

    public Sprite dokuSlimeKao;
    public Sprite slimeKao;
    public Sprite girlKao;
    public Sprite naottaGirlKao;

    public Sprite[] slashes;
    public Sprite[] heals;

    public Image seiken;
    public Image girl;

    public Sprite normalGirlSprite;
    public Sprite poisoneGirlSprite;

    private bool healedGirl = false;
    private bool showedSword = false;

    /// <summary>
    /// Resets the stage every time it is enabled, so a retry after an ending starts from the
    /// scene's initial layout rather than from leftover state.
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
            // Images named TapArea keep their alpha; every other image under the content root is
            // made fully opaque again, undoing earlier fades.
            if (img != null && img.name != "TapArea")
            {
                Globals.SetAlpha(img, 1);
            }

            // Counts PoisonSlime children, so the kill target matches the scene; with three
            // slimes, slimeNum is 3 and the third kill reveals gedoku.
            if (child.name == "PoisonSlime")
            {
                slimeNum++;
                child.GetComponent<Image>().sprite = normalSlimeSprite;
            }
        }

        girl.sprite = poisoneGirlSprite;

        seiken.gameObject.SetActive(false);
        // The seiken starts fully transparent so that the 1 second DOFade in ClickGirl has
        // something to fade in from.
        Globals.SetAlpha(seiken.GetComponent<Image>(), 0);

        gedoku.SetActive(false);

        gotPaint = false;

        slimePainteds.Clear();

        beatenSlimeNum = 0;
        healedGirl = false;
        showedSword = false;
    }

    /// <summary>
    /// Keyed by GameObject instance ID and only ever set to true, so a missing key means the slime
    /// is unpainted.
    /// </summary>
    Dictionary<int, bool> slimePainteds = new Dictionary<int, bool>();

    IEnumerator ClickPoisonSlime(GameObject slime)
    {
        var id = slime.GetInstanceID();
        // A painted slime is killed; any other slime poisons the player and ends the run.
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
        // The green filter fades to 0.4 alpha over 0.25s while the stage shakes for 0.5s. The
        // fade-out is appended after both, so it runs from about 0.5s to 1.2s.
        seq.Append(filterImage.DOFade(0.4f, 0.25f));
        seq.Join(GetComponent<RectTransform>().DOShakePosition(0.5f, 20f, 10, 90f, false, true));

        seq.Append(filterImage.DOFade(0f, 0.7f));

        yield return Seq(seq);

        filterImage.gameObject.SetActive(false);

        yield return Msg("毒があるから直接触れたら毒で死ぬぜ。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);

        // Touching an unpainted slime always leads to the SLIME_POISON ending.
        yield return stageScreenMgr.GoToEnd(Ends.EndType.SLIME_POISON);
    }

    public void OnClickPoisonSlime(GameObject slime)
    {
        Novel(ClickPoisonSlime(slime));
    }

    IEnumerator KillSlime(GameObject slime)
    {
        // The counter rises before the animation, so the check below fires on the kill that makes
        // it equal to slimeNum. With two slimes, the second kill sets it to 2.
        beatenSlimeNum++;

        if (beatenSlimeNum == slimeNum)
        {
            gedoku.SetActive(true);
            // Places the gedoku where the last slime stands, copying its anchored position.
            gedoku.GetComponent<RectTransform>().anchoredPosition = slime.GetComponent<RectTransform>().anchoredPosition;

            yield return Msg("毒を扱う者として毒消し草を持つのは当然だぜ・・・", slimeKao, NewNovelScreenMgr.FaceType.Right);
        }

        App.instance.PlaySE(App.instance.kendeKiruSE);
        var image = slime.GetComponent<Image>();
        image.sprite = attackedSlimeSprite;

        var slash = slime.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);

        yield return Anim(slash, slashes, 0.02f);

        slash.gameObject.SetActive(false);

        var killSlimeSeq = DOTween.Sequence();
        killSlimeSeq.Append(image.DOFade(0, 0.5f));
        // Deactivates the slime only after the 0.5s fade has finished.
        killSlimeSeq.AppendCallback(() => { slime.SetActive(false); });

        yield return Seq(killSlimeSeq);
    }

    IEnumerator ClickGedoku()
    {
        // Hides the gedoku before granting it, so the pickup can only happen once.
        gedoku.SetActive(false);
        yield return GetItem(gedokuDef);
    }

    public void OnClickGedoku()
    {
        Novel(ClickGedoku());
    }

    public void OnDropPaintAtPoisonSlime(Image slime)
    {
        // The item check comes before the painted check, so a drop on a slime that is already
        // painted still calls UseItem with false.
        var used = stageScreenMgr.UseItem(paintDef.itemName, false);
        if (used == false) return;

        var id = slime.gameObject.GetInstanceID();
        if (slimePainteds.ContainsKey(id) && slimePainteds[id] == true) return;

        // 塗った時の効果音
        App.instance.PlaySE(App.instance.penkiSE);
        slime.sprite = gedokuSlimeSprite;
        slimePainteds[id] = true;
    }

    public void OnDropAtGirl()
    {
        Novel(DropAtGirl());
    }

    IEnumerator DropAtGirl()
    {
        // Nothing happens unless UseItem, called with true, reports success.
        var used = stageScreenMgr.UseItem(gedokuDef.itemName, true);
        if (used == false) yield break;

        App.instance.PlaySE(App.instance.kaifukuSE);
        girl.sprite = normalGirlSprite;
        var heal = girl.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);
        // Set only after the heal animation ends, so a click during the animation still gets the
        // poisoned dialogue.
        healedGirl = true;
    }

    IEnumerator ClickGirl()
    {
        // Once the sword has been shown, later clicks do nothing.
        if (showedSword) yield break;

        if (healedGirl)
        {
            showedSword = true;
            seiken.gameObject.SetActive(true);

            App.instance.PlayBGM(App.instance.kaiketuBGM);

            yield return Msg("ありがとう！まさか助けていただけると！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("この恩は必ずかえすぞ！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("そういえばこの間拾ったこの剣を君にあげよう！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("何？これは聖剣だったのか？まぁなんにせよよかったな！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);

            var seq2 = DOTween.Sequence();
            seq2.Append(seiken.DOFade(1, 1f));

            yield return Seq(seq2);
            yield break;
        }

        yield return Msg("まさか毒スライムにやられるとは・・・なんとか逃げてきたが・・・", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("このままでは身がもたないな。", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("誰か毒消し草でも持ってきてくれないだろうか。", girlKao, NewNovelScreenMgr.FaceType.Right);

        // The paint is given only on the first visit to the poisoned girl; later visits repeat
        // just the three lines above.
        if (!gotPaint)
        {
            yield return new WaitForSeconds(0.3f);
            yield return Msg("何の役に立つかわからないが、青いペンキがそこに落ちていたぞ。", girlKao, NewNovelScreenMgr.FaceType.Right);
            gotPaint = true;

            yield return GetItem(paintDef);
        }
    }

    public void OnClickGirl()
    {
        Novel(ClickGirl());
    }
}
