/*
 * Drives the title screen. OnEnable picks the title variant from a saved ending flag, starts title
 * music and fills jisyaAdRoot's children with shuffled app icons from a downloaded XML list. Init
 * resets the screens, binds stage buttons up to App.clearedStageNumber and may play the opening,
 * which leads straight into stage 1. Screen changes run as DOTween sequences while alphaFilter
 * blocks input. Every stage start calls stageScreenMgr.EnableStage at once and StartStage when the
 * transition ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenMgr : MonoBehaviour 
{
    /// <summary>
    /// Kept active during transitions so it covers the screen and blocks taps; each sequence's
    /// final callback turns it off again.
    /// </summary>
    public GameObject alphaFilter;
    public RectTransform titleScreen;
    public RectTransform selectStageScreen;
    public RectTransform stageScreen;

    /// <summary>
    /// False until the gallery buttons have been instantiated; afterwards OnClickEndsBtn reuses
    /// endsRoot's children by index instead of creating more.
    /// </summary>
    bool initedEnds = false;
    public RectTransform endsRoot;
    public RectTransform endPrefab;
    public GameObject endsScreen;

    public RectTransform jisyaAdRoot;
    /// <summary>
    /// Set only after every icon has loaded, so a failed parse leaves it false and the next
    /// OnEnable downloads again.
    /// </summary>
    bool jisyakoukokuDone = false;

    public GameObject miKuria;
    public GameObject afterKuria;

    public RectTransform stageSelectHeader;

    public RectTransform showStageNumberLabel;

    public RectTransform stageBtnGroup;

    public StageScreenMgr stageScreenMgr;

    public GameObject settingPanelPrefab;

    /// <summary>
    /// Hides every slot first. Slots beyond the number of XML entries stay hidden; with 5 slots and
    /// 3 entries, slots 3 and 4 stay inactive.
    /// </summary>
    IEnumerator JisyaKoukoku()
    {
        // Returns at once after one complete run, so re-enabling the screen adds no second click
        // listener to a slot.
        if (jisyakoukokuDone) yield break;

        for (int i=0; i<jisyaAdRoot.childCount; i++)
        {
            Transform ad = jisyaAdRoot.GetChild(i);
            ad.gameObject.SetActive (false);
        }

        string dirUrl = "https://promo.example/zisya";
        WWW www = new WWW(dirUrl + "/app.xml");
        yield return www;

        XmlDocument doc = new XmlDocument();
        // A null resolver stops the parser from fetching external DTDs or entities named in the
        // downloaded text.
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml (www.text);
        }catch(XmlException) {
            // A malformed or empty response ends the coroutine with all slots hidden.
            yield break;
        }
        XmlElement root = doc.DocumentElement;

        List<JisyaAdData> xmlNodes = new List<JisyaAdData>();
        foreach (XmlElement node in root)
        {
            JisyaAdData nodeData = new JisyaAdData();
            nodeData.iconName = node.GetAttribute ("image");

            if (Application.platform == RuntimePlatform.Android)
            {
                nodeData.url = "https://play.google.com/store/apps/details?id=" + node.GetAttribute ("androidID");
            } 
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                nodeData.url = "https://itunes.apple.com/jp/app/id" + node.GetAttribute ("iosID") + "?mt=8";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                nodeData.url = "https://play.google.com/store/apps/details?id=" + node.GetAttribute ("androidID");
            }
            xmlNodes.Add (nodeData);
        }

        // Fisher–Yates shuffle: n walks down from Count-1 to 1, and position n swaps with a random
        // k in 0..n. With 3 entries, n=2 swaps with k in 0..2, then n=1 swaps with k in 0..1.
        System.Random rng = new System.Random ();
        int n = xmlNodes.Count;
        while (n > 1) {  
            n--;  
            int k = rng.Next(n + 1);  
            JisyaAdData value = xmlNodes[k];  
            xmlNodes[k] = xmlNodes[n];  
            xmlNodes[n] = value;  
        } 

        // Slots that will get an icon are activated at alpha 0, so each one appears only once the
        // next loop has set its icon.
        for (int i=0; i<jisyaAdRoot.childCount; i++)
        {
            if (i >= xmlNodes.Count) break;

            Transform ad = jisyaAdRoot.GetChild(i);
            ad.gameObject.SetActive (true);

            Globals.SetAlpha (ad.GetComponent<Image> (), 0);
        }

        for(int i=0;i<jisyaAdRoot.childCount;i++)
        {
            Transform ad = jisyaAdRoot.GetChild(i);

            if (i >= xmlNodes.Count) 
            {
                break;
            }

            JisyaAdData data = xmlNodes[i];
            WWW iconWWW = new WWW (dirUrl + "/" + data.iconName);
            // Icons download one after another; each slot becomes visible as soon as its own icon
            // arrives.
            yield return iconWWW;
            Texture2D texture = iconWWW.texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            ad.GetComponent<Image> ().sprite = sprite;

            SetOnClickJisyaAd (ad.GetComponent<Button> (), data.url);

            Globals.SetAlpha (ad.GetComponent<Image> (), 1);
        }

        jisyakoukokuDone = true;
    }

    public void SetOnClickJisyaAd(Button ad, string url)
    {
        ad.onClick.AddListener(() => {
            Application.OpenURL (url);
        });
    }

    void OnEnable()
    {
        // GetInt returns 0 for a missing key, so a player who has never reached this ending sees
        // miKuria.
        if (PlayerPrefs.GetInt ("End-" + App.instance.ends.Get (Ends.EndType.TRUE).title) == 1) {
            miKuria.SetActive (false);
            afterKuria.SetActive (true);
        } else {
            miKuria.SetActive (true);
            afterKuria.SetActive (false);
        }

        App.instance.PlayBGM (App.instance.titleBGM);
        StartCoroutine(JisyaKoukoku());
    }

    /// <summary>
    /// Plays the opening, then skips stage selection and starts stage 1 directly. The screens are
    /// repositioned before the fade, so the filter already covers the selection layout.
    /// </summary>
    IEnumerator Op()
    {
        NewNovelScreenMgr.instance.gameObject.SetActive (true);
        yield return NewNovelScreenMgr.instance.Opening ();
        
        titleScreen.anchoredPosition = new Vector2(-titleScreen.sizeDelta.x, 0);
        selectStageScreen.anchoredPosition = new Vector2(0, 0);

        alphaFilter.SetActive (true);
        int stageNumber = 1;
        showStageNumberLabel.GetComponent<Text>().text = stageNumber + "剣め…";
        stageSelectHeader.anchoredPosition = new Vector2 (-selectStageScreen.sizeDelta.x, 0);

        // Fades the filter to opaque over 1 second; the novel screen is reset and hidden while it
        // is covered.
        yield return NewNovelScreenMgr.instance.Seq (DOTween.Sequence ().Append (alphaFilter.GetComponent<Image> ().DOFade (1, 1)));
        NewNovelScreenMgr.instance.ResetOp ();

        NewNovelScreenMgr.instance.gameObject.SetActive (false);

        // The filter turns transparent but stays active, so input stays blocked until the sequence
        // callback disables it.
        Globals.SetAlpha (alphaFilter.GetComponent<Image> (), 0);

        yield return new WaitForSeconds (.5f);

        Sequence seq = DOTween.Sequence ();
        // The label slides in, holds for 1 s, slides out one screen width to the left, then both
        // screens fade.
        seq.AppendInterval(.5f);
        seq.Append(showStageNumberLabel.DOLocalMoveX (0, .5f));
        seq.AppendInterval (1);
        seq.Append(showStageNumberLabel.DOLocalMoveX (-selectStageScreen.sizeDelta.x, .5f));
        seq.AppendInterval (.5f);

        App.instance.PlayBGM (App.instance.hanyouBGM);
        CanvasGroup selectStageScreenCG = selectStageScreen.GetComponent<CanvasGroup> ();
        CanvasGroup titleScreenCG = titleScreen.GetComponent<CanvasGroup> ();
        seq.Join (selectStageScreenCG.DOFade (0, Globals.FADE_SCREEN_DUR));
        seq.Join (titleScreenCG.DOFade (0, Globals.FADE_SCREEN_DUR));

        seq.AppendCallback (() => {
            titleScreen.gameObject.SetActive (false);
            selectStageScreen.gameObject.SetActive (false);
            alphaFilter.SetActive (false);
            stageScreenMgr.StartStage ();
        });
        seq.Play ();

        // Called right after Play, so the stage is prepared while the animation runs; StartStage
        // waits for the callback.
        stageScreenMgr.EnableStage (stageNumber);
    }

    /// <summary>
    /// ToTopFromStage calls this again on every return, so each step here must tolerate repeats.
    /// </summary>
    public void Init()
    {
        endsScreen.SetActive (false);

        titleScreen.gameObject.SetActive (true);
        selectStageScreen.gameObject.SetActive (true);
        stageScreen.gameObject.SetActive (true);
        // The selection screen waits one title width to the right until OnClickStartBtn slides it
        // in.
        selectStageScreen.anchoredPosition = new Vector3 (titleScreen.sizeDelta.x, 0, 0);

        showStageNumberLabel.anchoredPosition = new Vector2(showStageNumberLabel.anchoredPosition.x + selectStageScreen.sizeDelta.x, showStageNumberLabel.anchoredPosition.y);

        Button[] stageBtns = stageBtnGroup.GetComponentsInChildren<Button> ();
        for (int i=0; i<stageBtns.Length; i++)
        {
            SetStageBtnListener (stageBtns [i], i);
        }

        // skipOpening takes precedence over opMita; Op and its automatic stage 1 start run only
        // when neither is set.
        if (App.instance.skipOpening) {
            NewNovelScreenMgr.instance.gameObject.SetActive (false);
        } else {
            if (!App.opMita) {
                App.instance.PlayBGM (App.instance.bossBGM);
                StartCoroutine (Op ());
            } else {
                NewNovelScreenMgr.instance.gameObject.SetActive (false);
            }
        }
    }

    /// <summary>
    /// Makes the selection screen visible and on screen again, then reuses the normal stage-start
    /// path.
    /// </summary>
    public void OnRetry(int stageNumber)
    {
        selectStageScreen.anchoredPosition = Vector2.zero;
        selectStageScreen.gameObject.SetActive (true);
        showStageNumberLabel.anchoredPosition = new Vector2(selectStageScreen.sizeDelta.x, showStageNumberLabel.anchoredPosition.y);
        selectStageScreen.GetComponent<CanvasGroup> ().alpha = 1;
        OnClickStageBtn (stageNumber);
    }

    /// <summary>
    /// Raises the cleared count and rebinds every button, so buttons with index up to 11 become
    /// playable.
    /// </summary>
    public void EnableAllStages()
    {
        App.clearedStageNumber = 11;
        Button[] stageBtns = stageBtnGroup.GetComponentsInChildren<Button> ();
        for (int i=0; i<stageBtns.Length; i++)
        {
            SetStageBtnListener (stageBtns [i], i);
        }
    }

    /// <summary>
    /// Init does not undo a stage start's fades and slides, so the alphas and positions are
    /// restored here.
    /// </summary>
    public void ToTopFromStage()
    {
        Init ();

        CanvasGroup titleCG = titleScreen.GetComponent<CanvasGroup> ();
        titleCG.alpha = 1;
        titleScreen.anchoredPosition = Vector2.zero;
        CanvasGroup selectStageCG = selectStageScreen.GetComponent<CanvasGroup> ();
        selectStageCG.alpha = 1;
        selectStageScreen.anchoredPosition = new Vector2(titleScreen.sizeDelta.x, 0);
        stageSelectHeader.anchoredPosition = Vector2.zero;
        showStageNumberLabel.anchoredPosition = new Vector2 (selectStageScreen.anchoredPosition.x + selectStageScreen.sizeDelta.x, showStageNumberLabel.anchoredPosition.y);
    }

    public void OnClickOpeningBtn()
    {
        StartCoroutine (ClickOpeningBtn ());
    }

    IEnumerator ClickOpeningBtn()
    {
        App.instance.PlaySE (App.instance.posiBtnSE);
        NewNovelScreenMgr.instance.gameObject.SetActive (true);
        yield return NewNovelScreenMgr.instance.Opening ();
        yield return NewNovelScreenMgr.instance.FadeResetOp ();
        App.instance.PlayBGM (App.instance.titleBGM);
    }

    public void OnClickStartBtn()
    {
        App.instance.PlaySE (App.instance.posiBtnSE);

        alphaFilter.SetActive (true);
        Sequence seq = DOTween.Sequence ();
        // Both moves are joined, so the title leaves to the left while selection enters from the
        // right, over 0.5 s.
        seq.Join (titleScreen.DOLocalMoveX (-titleScreen.sizeDelta.x, Globals.SLIDE_SCREEN_DUR));
        seq.Join (selectStageScreen.DOLocalMoveX (0, Globals.SLIDE_SCREEN_DUR));
        seq.AppendCallback (() => {
            alphaFilter.SetActive (false);
        });
        seq.Play ();
    }

    public void OnClickTopBtn()
    {
        App.instance.PlaySE (App.instance.closeBtnSE);

        alphaFilter.SetActive (true);
        Sequence seq = DOTween.Sequence ();
        seq.Join (titleScreen.DOLocalMoveX (0, Globals.SLIDE_SCREEN_DUR));
        seq.Join (selectStageScreen.DOLocalMoveX (titleScreen.sizeDelta.x, Globals.SLIDE_SCREEN_DUR));
        seq.AppendCallback (() => {
            alphaFilter.SetActive (false);
        });
        seq.Play ();
    }

    /// <summary>
    /// The button at index i starts stage i+1 and is enabled when i &lt;= App.clearedStageNumber.
    /// With cleared 2, buttons 0–2 start stages 1–3; the rest are dimmed to 0.2 and disabled.
    /// </summary>
    void SetStageBtnListener(Button btn, int index)
    {
        CanvasGroup btnCanvasGroup = btn.GetComponent<CanvasGroup> ();

        if (index <= App.clearedStageNumber) {
            btn.interactable = true;
            btnCanvasGroup.alpha = 1;

            // Cleared first because Init and EnableAllStages rebind the same buttons; otherwise
            // each call would stack another listener.
            btn.onClick.RemoveAllListeners ();
            btn.onClick.AddListener (() => {
                OnClickStageBtn (index + 1);
            });
        } else {
            btnCanvasGroup.alpha = 0.2f;
            btn.interactable = false;
        }
    }

    /// <summary>
    /// stageNumber is 1-based. Slides the header out, shows the number label for 1 s, fades both
    /// screens, then hands over to stageScreenMgr.
    /// </summary>
    public void OnClickStageBtn(int stageNumber)
    {
        App.instance.PlaySE (App.instance.posiBtnSE);

        alphaFilter.SetActive (true);
        showStageNumberLabel.GetComponent<Text>().text = stageNumber + "剣め…";

        Sequence seq = DOTween.Sequence ();
        seq.Append (stageSelectHeader.DOLocalMoveX(-selectStageScreen.sizeDelta.x, .5f).SetEase(Ease.OutCirc));
        seq.Append(showStageNumberLabel.DOLocalMoveX (0, .5f));
        seq.AppendInterval (1);
        seq.Append(showStageNumberLabel.DOLocalMoveX (-selectStageScreen.sizeDelta.x, .5f));

        seq.AppendInterval (.5f);

        if (stageNumber == 9)
        {
            App.instance.PlayBGM (App.instance.sabisiiMuraBGM);
        }
        else if (stageNumber == 12)
        {
            App.instance.PlayBGM (App.instance.bossBGM);
        }
        else
        {
            App.instance.PlayBGM (App.instance.hanyouBGM);
        }

        CanvasGroup selectStageScreenCG = selectStageScreen.GetComponent<CanvasGroup> ();
        CanvasGroup titleScreenCG = titleScreen.GetComponent<CanvasGroup> ();
        seq.Join (selectStageScreenCG.DOFade (0, Globals.FADE_SCREEN_DUR));
        seq.Join (titleScreenCG.DOFade (0, Globals.FADE_SCREEN_DUR));

        seq.AppendCallback (() => {
            titleScreen.gameObject.SetActive (false);
            selectStageScreen.gameObject.SetActive (false);
            alphaFilter.SetActive (false);
            stageScreenMgr.StartStage ();
        });
        seq.Play ();

        stageScreenMgr.EnableStage (stageNumber);
    }

    public void OnClickSettingBtn()
    {
        App.instance.PlaySE (App.instance.posiBtnSE);
        Globals.ShowSettingPanel (settingPanelPrefab, this.GetComponent<RectTransform> (), alphaFilter);
    }

    public void OnClickEndsBtn()
    {
        App.instance.PlaySE (App.instance.posiBtnSE);

        int index = 0;
        // Buttons follow Ends.EndType's declaration order, so reuse by index needs endsRoot's
        // children in that order; the third value gets No.3.
        foreach (Ends.EndType endType in Enum.GetValues(typeof(Ends.EndType)))
        {
            Transform endBtn;
            if (initedEnds) {
                endBtn = endsRoot.GetChild (index);
            } else {
                endBtn = Instantiate<RectTransform> (endPrefab);
                // Scale is reset because SetParent keeps world scale by default.
                endBtn.SetParent (endsRoot);
                endBtn.localScale = Vector3.one;
                endBtn.Find ("NumberLabel").GetComponent<Text> ().text = "No." + (index + 1);
            }

            // An ending counts as reached only when endStatuses holds its key set to true;
            // otherwise its title is masked and the button dimmed.
            if (!(App.endStatuses.ContainsKey(endType) && App.endStatuses[endType])) {
                endBtn.Find ("Text").GetComponent<Text> ().text = "？？？";
                endBtn.GetComponent<CanvasGroup> ().alpha = 0.4f;
            } else {
                endBtn.Find ("Text").GetComponent<Text> ().text = App.instance.ends.Get (endType).title;
                endBtn.GetComponent<CanvasGroup> ().alpha = 1;
            }
                
            index = index + 1;
        }
        initedEnds = true;
        endsScreen.SetActive (true);
    }

    public void OnClickCloseEndsBtn()
    {
        App.instance.PlaySE (App.instance.closeBtnSE);
        endsScreen.SetActive (false);
    }

    /// <summary>
    /// Holds one XML element: the icon file name under the promo directory and the store link for
    /// the current platform.
    /// </summary>
    struct JisyaAdData
    {
        public string iconName;
        public string url;
    }
}
