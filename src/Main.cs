/*
 * The start: builds the scene "main" in code, as the Unity editor's scene would hold it, and hands
 * it to the player. Every object the scripts reference, look up by name, loop over, tap or drop on
 * is built here and wired; every art and sound field gets a blank placeholder named after it.
 * Settings (environment variables): DATA_PATH and PLATFORM for the engine, SKIP_OPENING,
 * ENABLE_LOG, SHOW_DEBUG_MENU and SKIP_MSG (1 to turn on), and PROMO_DIR, the folder that stands in
 * for the promo server (the promo folder beside the program when unset).
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the whole scene hierarchy in code from small factories, each of which makes one named
/// GameObject under a parent and attaches one component: an image, button, text, drop trigger or
/// script. Main maps the promo host to a folder and hands Build to Player.Run. Build makes the App
/// object, then the stage screen, the title and stage-select screens and the novel screen under one
/// canvas, then the root-level loading cover, the two prefabs and the twelve stage areas. The
/// managers are cross-wired as they are built, so the order matters: BuildTitle and
/// BuildNovelScreen read or write fields of the StageScreenMgr made first, and every stage is
/// parented under its stageRoot.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Reference canvas size; Area and Full give their objects exactly this size, so every screen,
    /// view and full-screen filter covers the same 720 by 1280 rectangle.
    /// </summary>
    const float W = 720, H = 1280;

    static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // Registered before Player.Run, so the mapping already exists when Build and the scene's
        // scripts run; the ?? fallback applies only when the variable is unset.
        WWW.hostFolders["promo.example"] = Environment.GetEnvironmentVariable("PROMO_DIR") ?? Path.Combine(AppContext.BaseDirectory, "promo");
        Player.Run("main", Build);
    }

    /// <summary>
    /// Only the exact string "1" turns a setting on; an unset variable, "true", "yes" or "01" all
    /// give false.
    /// </summary>
    static bool Setting(string name) { return Environment.GetEnvironmentVariable(name) == "1"; }

    // ---- Building blocks ----

    static GameObject Go(Transform parent, string name, bool active = true)
    {
        // Every helper below ends up here; a null parent makes a root object (App, Canvas,
        // Loading, the prefabs), and active false lets a screen, filter or stage start hidden.
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    // An empty full-screen area.
    static RectTransform Area(Transform parent, string name, bool active = true)
    {
        var area = (RectTransform)Go(parent, name, active).transform;
        area.sizeDelta = new Vector2(W, H);
        return area;
    }

    static Image Img(Transform parent, string name, float alpha = 1, bool active = true)
    {
        var image = Go(parent, name, active).AddComponent<Image>();
        // Callers pass alpha 0 for images that must exist in the hierarchy but start invisible,
        // such as TapArea, MarchantCoin and the Kishidan images.
        image.SetAlpha(alpha);
        return image;
    }

    static Image Full(Transform parent, string name, float alpha = 1, bool active = true)
    {
        var image = Img(parent, name, alpha, active);
        image.rectTransform.sizeDelta = new Vector2(W, H);
        // The colour is overwritten with black at the given alpha, so a Full image is a black
        // cover or dimmer; a caller that wants another tint sets color afterwards, as
        // NovelBtnFilter does with white.
        image.color = new Color(0, 0, 0, alpha);
        return image;
    }

    static Button Btn(Transform parent, string name, UnityAction onClick = null)
    {
        // Every button is built on an Img, so it always carries an Image as well, which callers
        // fetch with GetComponent<Image>().
        var button = Img(parent, name).gameObject.AddComponent<Button>();
        // With no listener, onClick stays empty; some callers add one afterwards so that the
        // lambda can capture the button's own object.
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static GameObject Drop(Component target, UnityAction onDrop)
    {
        // Returns the GameObject rather than the trigger so the call can be chained, as in
        // Drop(Btn(...), handler).GetComponent<Image>().
        target.gameObject.AddComponent<EventTrigger>().onDrop.AddListener(onDrop);
        return target.gameObject;
    }

    static Text Txt(Transform parent, string name)
    {
        return Go(parent, name).AddComponent<Text>();
    }

    static T Add<T>(GameObject go) where T : Component
    {
        // Use Add rather than AddComponent for any script whose public art and sound fields need
        // filling.
        var component = go.AddComponent<T>();
        // Fill runs right after AddComponent, before the builder assigns anything, so any field
        // the builder sets afterwards replaces its placeholder.
        Fill(component);
        return component;
    }

    static Sprite Placeholder(string name)
    {
        // A 64 by 64 texture with a sprite over all of it and a centred pivot; the texture carries
        // the field name, so a placeholder can be traced back to the field it fills.
        return Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }

    // Gives every art and sound field a blank placeholder named after the field.
    static void Fill(object component)
    {
        // Only public instance fields are looked at, and types must match exactly, so private,
        // static, List<Sprite> or derived-type fields are left as they are.
        foreach (var f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // A Sprite[] field always gets three entries, indices 0 to 2, named like "coins[0]"
            // for a field called coins; an ItemDef field gets an item named after the field, with
            // its own placeholder sprite.
            if (f.FieldType == typeof(Sprite)) f.SetValue(component, Placeholder(f.Name));
            else if (f.FieldType == typeof(Sprite[])) f.SetValue(component, Enumerable.Range(0, 3).Select(i => Placeholder($"{f.Name}[{i}]")).ToArray());
            else if (f.FieldType == typeof(AudioClip)) f.SetValue(component, new AudioClip(f.Name));
            else if (f.FieldType == typeof(Texture2D)) f.SetValue(component, new Texture2D(64, 64) { name = f.Name });
            else if (f.FieldType == typeof(ItemDef)) f.SetValue(component, new ItemDef { itemName = f.Name, sprite = Placeholder(f.Name) });
        }
    }

    // ---- The scene ----

    static void Build(string scene)
    {
        // App is a root object made first, so the builders below can give it references
        // (app.Share, app.TestSaveEnd) and hang its audio sources under it.
        var app = Add<App>(Go(null, "App"));
        app.skipOpening = Setting("SKIP_OPENING");
        app.enableLog = Setting("ENABLE_LOG");
        app.showDebugMenu = Setting("SHOW_DEBUG_MENU");
        app.skipMsg = Setting("SKIP_MSG");
        // Element 0 of sources sits on the BGM child and element 1 on the SE child; the order of
        // this array is the only link between them.
        app.sources = new[] { Go(app.transform, "BGM").AddComponent<AudioSource>(), Go(app.transform, "SE").AddComponent<AudioSource>() };

        var canvas = Area(null, "Canvas");
        // The stage screen comes first: BuildTitle needs its stageScreen, and both BuildTitle and
        // BuildNovelScreen write into its manager (titleScreenMgr, itemGetPanel).
        var stage = BuildStageScreen(app, canvas);
        app.titleScreenMgr = BuildTitle(app, canvas, stage);
        app.newNovelScreenMgr = BuildNovelScreen(stage, canvas);
        // Loading is a root object, not under the Canvas, and starts inactive as an opaque black
        // cover.
        app.loading = Full(null, "Loading", 1, false).gameObject;
        // Needs both managers, because they share the single SettingPanel prefab.
        BuildPrefabs(app.titleScreenMgr, stage);
        // Stages come last, since they are parented under stageRoot and their clear buttons call
        // the stage manager's StageClear.
        BuildStages(app, stage);
    }

    static StageScreenMgr BuildStageScreen(App app, Transform canvas)
    {
        var t = Area(canvas, "StageScreen");
        // The manager sits on the StageScreen area itself; the seikenSprites array assigned below
        // replaces whatever Fill gave that field.
        var s = Add<StageScreenMgr>(t.gameObject);
        s.stageScreen = t;
        s.stageRoot = (RectTransform)Go(t, "StageRoot").transform;
        s.hideInNovel = Go(t, "HideInNovel");
        // The arrows, the menu button and the item panel are all children of HideInNovel, so that
        // one object holds the whole HUD.
        var hud = s.hideInNovel.transform;
        s.leftBtn = Btn(hud, "LeftBtn", s.OnClickMoveLeftBtn).gameObject;
        s.rightBtn = Btn(hud, "RightBtn", s.OnClickMoveRightBtn).gameObject;
        Btn(hud, "HumbergerMenuBtn", s.OnClickHumbergerMenuBtn);
        s.itemPanel = (RectTransform)Go(hud, "ItemPanel").transform;
        // Four slots, Item1 to Item4; each gets a CanvasGroup, an Item linked back to the manager,
        // a Draggable, and an X button whose listener is bound to that slot's own Item, because
        // item is declared inside the loop.
        for (int i = 1; i <= 4; i++)
        {
            var slot = Img(s.itemPanel, "Item" + i).gameObject;
            slot.AddComponent<CanvasGroup>();
            var item = slot.AddComponent<Item>();
            item.stageScreenMgr = s;
            slot.AddComponent<Draggable>();
            Btn(slot.transform, "X", item.Consume);
        }
        // Both filters start inactive: AlphaFilter fully transparent and BlackFilter at half-dark
        // black.
        s.alphaFilter = Full(t, "AlphaFilter", 0, false).gameObject;
        s.blackFilter = Full(t, "BlackFilter", 0.5f, false).gameObject;
        s.humbergerMenu = Img(t, "HumbergerMenu").rectTransform;
        Btn(s.humbergerMenu, "SettingBtn", s.OnClickSettingBtn);
        Btn(s.humbergerMenu, "TopBtn", s.OnClickTopBtn);
        Btn(s.humbergerMenu, "RetryBtn", s.OnClickRetryBtn);
        Btn(s.humbergerMenu, "EndBtn", () => s.OnClickEndBtn());
        Btn(s.humbergerMenu, "CloseHumbergerMenuBtn", s.OnClickCloseHumbergerMenuBtn);

        // Unlike the filters, the game-over and stage-clear views are created active, as opaque
        // black covers.
        s.gameOverView = Full(t, "GameOverView");
        s.gameOverLabel = Img(s.gameOverView.transform, "GameOverLabel").rectTransform;
        s.gameOverYuusha = Img(s.gameOverView.transform, "GameOverYuusha").rectTransform;
        s.gameOverGroup = Go(s.gameOverView.transform, "GameOverGroup").AddComponent<CanvasGroup>();
        s.gameOverStageNumberLabel = Txt(s.gameOverGroup.transform, "GameOverStageNumberLabel");
        Btn(s.gameOverGroup.transform, "RetryBtn", s.OnClickRetryBtn);
        Btn(s.gameOverGroup.transform, "TopBtn", s.OnClickTopBtn);

        s.stageClearView = Full(t, "StageClearView");
        s.stageClearLabel = Img(s.stageClearView.transform, "StageClearLabel").rectTransform;
        s.stageClearYuusha = Img(s.stageClearView.transform, "StageClearYuusha").rectTransform;
        s.stageClearSeiken = Img(s.stageClearView.transform, "StageClearSeiken");
        s.stageClearGroup = Go(s.stageClearView.transform, "StageClearGroup").AddComponent<CanvasGroup>();
        s.stageClearStageNumberLabel = Txt(s.stageClearGroup.transform, "StageClearStageNumberLabel");
        Btn(s.stageClearGroup.transform, "NextStageBtn", s.OnClickNextStageBtn);
        Btn(s.stageClearGroup.transform, "RetryBtn", s.OnClickRetryBtn);
        Btn(s.stageClearGroup.transform, "TopBtn", s.OnClickTopBtn);
        // One sword for each stage that has one, at its stage number less one; stage 10 has none.
        s.seikenSprites = Enumerable.Range(0, 11).Select(i => i == 9 ? null : Placeholder($"seikenSprites[{i}]")).ToArray();

        // The share button sits directly on the stage screen, outside HideInNovel, and calls
        // App.Share.
        s.shareBtn = Btn(t, "ShareBtn", app.Share).GetComponent<RectTransform>();
        s.reviewPanelRoot = Full(t, "ReviewPanelRoot", 0.5f, false).gameObject;
        Btn(s.reviewPanelRoot.transform, "ReviewOk", s.OnClickReviewOk);
        Btn(s.reviewPanelRoot.transform, "ReviewAtode", s.OnClickReviewAtode);
        // NewOpPanel starts inactive and opaque, and the Button is added to the panel itself, so a
        // tap anywhere on it reaches OnClickNewOpPanel.
        s.newOpPanelRoot = Full(t, "NewOpPanel", 1, false).gameObject;
        s.newOpPanelRoot.AddComponent<Button>().onClick.AddListener(s.OnClickNewOpPanel);
        // Created last, so it is the last child of the stage screen; in Unity's UI the later
        // siblings draw on top.
        s.topLevelAlphaFilter = Full(t, "TopLevelAlphaFilter", 0, false).gameObject;
        return s;
    }

    // TitleScreenMgr sits on the title screen, which starts inactive.
    static TitleScreenMgr BuildTitle(App app, Transform t, StageScreenMgr stage)
    {
        // Here t is the canvas, so the select, title and ends screens and this AlphaFilter become
        // siblings after StageScreen; the select screen starts active, the title screen inactive.
        var selectStageScreen = Full(t, "SelectStageScreen").rectTransform;
        var titleScreen = Full(t, "TitleScreen", 1, false).rectTransform;
        var title = Add<TitleScreenMgr>(titleScreen.gameObject);
        title.titleScreen = titleScreen;
        title.selectStageScreen = selectStageScreen;
        title.stageScreen = stage.stageScreen;
        title.stageScreenMgr = stage;
        // The link runs both ways, so either manager can reach the other.
        stage.titleScreenMgr = title;
        title.selectStageScreen.gameObject.AddComponent<CanvasGroup>();
        title.stageSelectHeader = (RectTransform)Go(title.selectStageScreen, "StageSelectHeader").transform;
        Btn(title.stageSelectHeader, "TopBtn", title.OnClickTopBtn);
        title.stageBtnGroup = (RectTransform)Go(title.selectStageScreen, "StageBtnGroup").transform;
        // Twelve stage buttons, StageBtn1 to StageBtn12, each with a CanvasGroup and no listener.
        for (int i = 1; i <= 12; i++) Btn(title.stageBtnGroup, "StageBtn" + i).gameObject.AddComponent<CanvasGroup>();
        title.showStageNumberLabel = (RectTransform)Txt(title.selectStageScreen, "ShowStageNumberLabel").transform;

        title.titleScreen.gameObject.AddComponent<CanvasGroup>();
        var ts = title.titleScreen;
        title.miKuria = Img(ts, "MiKuria").gameObject;
        title.afterKuria = Img(ts, "AfterKuria").gameObject;
        Btn(ts, "StartBtn", title.OnClickStartBtn);
        Btn(ts, "OpeningBtn", title.OnClickOpeningBtn);
        Btn(ts, "SettingBtn", title.OnClickSettingBtn);
        Btn(ts, "EndsBtn", title.OnClickEndsBtn);
        title.jisyaAdRoot = (RectTransform)Go(ts, "JisyaAdRoot").transform;
        for (int i = 1; i <= 4; i++) Btn(title.jisyaAdRoot, "JisyaAd" + i);
        // These three debug buttons are built whatever the SHOW_DEBUG_MENU setting; showDebugMenu
        // is only stored on App in Build.
        Btn(ts, "EnableAllStages", title.EnableAllStages);
        Btn(ts, "TestSaveEnd", app.TestSaveEnd);
        Btn(ts, "DeleteSaveData", app.DeleteSaveData);

        title.endsScreen = Full(t, "EndsScreen").gameObject;
        title.endsRoot = (RectTransform)Go(title.endsScreen.transform, "EndsRoot").transform;
        Btn(title.endsScreen.transform, "CloseEndsBtn", title.OnClickCloseEndsBtn);
        // The title has its own AlphaFilter, separate from the stage screen's one, and it also
        // starts inactive and transparent.
        title.alphaFilter = Full(t, "AlphaFilter", 0, false).gameObject;
        return title;
    }

    static NewNovelScreenMgr BuildNovelScreen(StageScreenMgr stage, Transform canvas)
    {
        // The novel screen is created after the title screens, so as a later sibling under the
        // canvas it draws over them.
        var screen = Area(canvas, "NewNovelScreen").gameObject;
        screen.AddComponent<CanvasGroup>();
        var n = Add<NewNovelScreenMgr>(screen);
        n.stageScreenMgr = stage;
        var t = screen.transform;
        n.novelBgFilter = Full(t, "NovelBgFilter").gameObject;
        n.chara1 = Img(t, "Chara1").rectTransform;
        // The two characters are placed symmetrically, 158 left and right of centre and 105 up.
        n.chara1.anchoredPosition = new Vector2(-158, 105);
        n.chara2 = Img(t, "Chara2").rectTransform;
        n.chara2.anchoredPosition = new Vector2(158, 105);
        // Coming after the characters and before MsgPanel and Options, this transparent white
        // full-screen button lies between them in sibling order.
        var filter = Full(t, "NovelBtnFilter", 0);
        filter.color = new Color(1, 1, 1, 0);
        filter.gameObject.AddComponent<Button>().onClick.AddListener(n.OnClickBtnFilter);
        n.novelBtnFilter = filter.gameObject;
        n.msgPanel = Img(t, "MsgPanel").gameObject;
        n.facePanel = (RectTransform)Go(n.msgPanel.transform, "FacePanel").transform;
        n.facePanel.anchoredPosition = new Vector2(-260, 0);
        n.face = Img(n.facePanel, "Face");
        n.msgComponent = Txt(n.msgPanel.transform, "MsgText");
        n.msgComponent.rectTransform.sizeDelta = new Vector2(500, 200);
        // With the default centred pivot, the 500-wide text at x 90 covers x -160 to 340, clear of
        // the face panel centred at -260.
        n.msgComponent.rectTransform.anchoredPosition = new Vector2(90, 0);
        n.options = (RectTransform)Go(t, "Options", false).transform;
        // Four option buttons, each with a child named Text, inside the Options container, which
        // starts inactive.
        for (int i = 1; i <= 4; i++) Txt(Btn(n.options, "Option" + i).transform, "Text");
        n.itemAlphaFilter = Full(t, "ItemAlphaFilter", 0.5f, false).gameObject;
        // The item-get panel belongs to the stage manager but is built on the novel screen, as a
        // 400 by 400 button that calls the novel manager's OnClickGetItemPanel.
        stage.itemGetPanel = Btn(t, "ItemGetPanel", n.OnClickGetItemPanel).GetComponent<RectTransform>();
        stage.itemGetPanel.sizeDelta = new Vector2(400, 400);
        stage.itemGetPanelImage = Img(stage.itemGetPanel, "ItemGetPanelImage");
        return n;
    }

    // The settings panel and the gallery entry live outside the scene; Instantiate copies them.
    static void BuildPrefabs(TitleScreenMgr title, StageScreenMgr stage)
    {
        // The panel root is made outside the canvas, with no parent, at half-dark black.
        var panelRoot = Full(null, "SettingPanel", 0.5f);
        Engine.Prefab(panelRoot.gameObject);
        var panel = Add<SettingPanel>(panelRoot.gameObject);
        var inner = Img(panelRoot.transform, "Panel").transform;
        panel.onBtn = Btn(inner, "OnBtn", panel.OnClickOnBtn).GetComponent<Image>();
        panel.offBtn = Btn(inner, "OffBtn", panel.OnClickOffBtn).GetComponent<Image>();
        Btn(inner, "CloseBtn", panel.OnClickCloseBtn);
        // enabledColor 255,200,0 is amber and disabledColor is mid grey, both fully opaque.
        panel.enabledColor = new Color32(255, 200, 0, 255);
        panel.disabledColor = new Color32(128, 128, 128, 255);
        // The title and stage managers get the same GameObject as their settings prefab.
        title.settingPanelPrefab = stage.settingPanelPrefab = panelRoot.gameObject;

        var entry = Go(null, "EndButton");
        Engine.Prefab(entry);
        entry.AddComponent<CanvasGroup>();
        // The ends entry has two text children, NumberLabel and Text, under a CanvasGroup root;
        // endPrefab keeps its transform.
        Txt(entry.transform, "NumberLabel");
        Txt(entry.transform, "Text");
        title.endPrefab = (RectTransform)entry.transform;
    }

    // ---- The twelve stages: each stage's views are its children ----

    static T Stage<T>(StageScreenMgr s, int number) where T : Stage
    {
        // Each stage is an inactive full-size area named Stage1 to Stage12 under stageRoot, with
        // its script on that area and its art filled by Add.
        var stage = Add<T>(Area(s.stageRoot, "Stage" + number, false).gameObject);
        stage.stageScreenMgr = s;
        return stage;
    }

    static Transform View(Stage stage, int number)
    {
        // Views are named View1, View2, View3 within a stage and are created active.
        return Area(stage.transform, "View" + number);
    }

    static void BuildStages(App app, StageScreenMgr s)
    {
        var s1 = Stage<Stage1>(s, 1);
        var v = View(s1, 1);
        for (int i = 0; i < 3; i++)
        {
            // slime is declared null first so the lambda can capture it; each iteration has its
            // own variable, so each of the three buttons passes its own object to OnClickSlime.
            GameObject slime = null;
            slime = Btn(v, "Slime", () => s1.OnClickSlime(slime)).gameObject;
            Img(slime.transform, "Slash", 1, false);
        }
        s1.maouSlime = Btn(v, "MaouSlime", s1.OnClickMaouSlime).GetComponent<RectTransform>();
        // The demon-king slime starts at half scale in x and y.
        s1.maouSlime.localScale = new Vector3(0.5f, 0.5f, 1);
        for (int i = 0; i < 4; i++)
        {
            GameObject coin = null;
            coin = Btn(v, "Coin", () => s1.OnClickCoin(coin)).gameObject;
        }
        // Marchant is both a tap target and a drop target; MarchantCoin is its invisible child.
        var marchant = Drop(Btn(v, "Marchant", s1.OnClickMarchant), s1.OnDropAtMarchant);
        s1.marchantCoin = Img(marchant.transform, "MarchantCoin", 0);
        // The sword calls the stage manager's StageClear directly, as the Seiken buttons of stages
        // 2, 3, 4 and 6 also do.
        s1.sword = Btn(v, "Sword", s.StageClear).GetComponent<Image>();
        // TapArea is an invisible image made last in the view, so it is the view's last child.
        Img(v, "TapArea", 0);

        var s2 = Stage<Stage2>(s, 2);
        v = View(s2, 1);
        for (int i = 0; i < 3; i++)
        {
            // Declaring and assigning slime in one statement, then adding the listener, gives the
            // same per-iteration capture without the null pre-declaration.
            var slime = Btn(v, "PoisonSlime").gameObject;
            slime.GetComponent<Button>().onClick.AddListener(() => s2.OnClickPoisonSlime(slime));
            // The drop handler gets the slime's Image, while the tap handler gets its GameObject.
            Drop(slime.transform, () => s2.OnDropPaintAtPoisonSlime(slime.GetComponent<Image>()));
            Img(slime.transform, "Slash", 1, false);
        }
        s2.girl = Drop(Btn(v, "Girl", s2.OnClickGirl), s2.OnDropAtGirl).GetComponent<Image>();
        Img(s2.girl.transform, "Heal", 1, false);
        s2.gedoku = Btn(v, "Gedoku", s2.OnClickGedoku).gameObject;
        s2.seiken = Btn(v, "Seiken", s.StageClear).GetComponent<Image>();
        Img(v, "TapArea", 0);

        var s3 = Stage<Stage3>(s, 3);
        v = View(s3, 1);
        for (int i = 0; i < 2; i++)
        {
            // Each of the two poison slimes has hidden Slash and Heal children, and both its tap
            // and drop handlers get its Image.
            var slime = Btn(v, "PoisonSlime").GetComponent<Image>();
            slime.GetComponent<Button>().onClick.AddListener(() => s3.OnClickPoisonSlime(slime));
            Drop(slime, () => s3.OnDropPoisonSlime(slime));
            Img(slime.transform, "Slash", 1, false);
            Img(slime.transform, "Heal", 1, false);
        }
        for (int i = 0; i < 3; i++)
        {
            var coin = Btn(v, "Coin").gameObject;
            coin.GetComponent<Button>().onClick.AddListener(() => s3.OnClickCoin(coin));
        }
        var bukiya = Drop(Btn(v, "Bukiya", s3.OnClickBukiya), s3.OnDropBukiya);
        s3.bukiyaCoin = Img(bukiya.transform, "BukiyaCoin").gameObject;
        s3.bukiyaSeiken = Btn(v, "BukiyaSeiken", s3.OnClickBukiyaSeiken).GetComponent<Image>();
        s3.girl = Drop(Btn(v, "Girl", s3.OnClickGirl), s3.OnDropGirl).GetComponent<Image>();
        Img(s3.girl.transform, "Heal", 1, false);
        s3.seiken = Btn(v, "Seiken", s.StageClear).gameObject;
        Img(v, "TapArea", 0);

        var s4 = Stage<Stage4>(s, 4);
        v = View(s4, 1);
        // Stage 4 uses three views: shops in views 1 and 2, and copies of the shops, sword and
        // helm in view 3.
        s4.bukiya = Btn(v, "Bukiya", s4.OnClickBukiya).gameObject;
        s4.sword = Btn(v, "Sword", s4.OnClickSword).gameObject;
        v = View(s4, 2);
        s4.bouguya = Btn(v, "Bouguya", s4.OnClickBouguya).gameObject;
        s4.helm = Btn(v, "Helm", s4.OnClickHelm).gameObject;
        // Kishidan is made invisible (alpha 0) rather than inactive.
        s4.kishidan = Img(v, "Kishidan", 0);
        v = View(s4, 3);
        s4.view3Bukiya = Img(v, "View3Bukiya").gameObject;
        s4.view3Bouguya = Img(v, "View3Bouguya").gameObject;
        s4.view3Sword = Img(v, "View3Sword").gameObject;
        s4.view3Helm = Img(v, "View3Helm").gameObject;
        s4.koyakku = Img(v, "Koyakku").gameObject;
        Img(s4.koyakku.transform, "Slash", 1, false);
        s4.seiken = Btn(v, "Seiken", s.StageClear).gameObject;

        var s5 = Stage<Stage5>(s, 5);
        v = View(s5, 1);
        // The elf buttons get no stage field; the stage knows them only through their handlers.
        Btn(v, "Elf1", s5.OnClickElf1);
        Btn(v, "Elf2", s5.OnClickElf2);
        Btn(v, "Elf3", s5.OnClickElf3);
        Drop(Btn(v, "ElfOsa", s5.OnClickElfOsa), s5.OnDropElfOsa);
        v = View(s5, 2);
        Btn(v, "DaElf1", s5.OnClickDaElf1);
        Btn(v, "DaElf2", s5.OnClickDaElf2);
        Btn(v, "DaElf3", s5.OnClickDaElf3);
        Btn(v, "DaElfOsa", s5.OnClickDaElfOsa);

        var s6 = Stage<Stage6>(s, 6);
        v = View(s6, 1);
        s6.shoujo = Drop(Btn(v, "Shoujo", s6.OnClickShoujo), s6.OnDropShoujo).GetComponent<Image>();
        s6.shoujoFood = Img(s6.shoujo.transform, "ShoujoFood").gameObject;
        s6.food = Btn(v, "Food", s6.OnClickFood).gameObject;
        v = View(s6, 2);
        Drop(Btn(v, "Yadoya", s6.OnClickYadoya), s6.OnDropYadoya);
        s6.kishidan = Img(v, "Kishidan", 0);
        // This Kishidan is enlarged to 1.2 in x and y and starts invisible.
        s6.kishidan.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        s6.seiken = Btn(v, "Seiken", s.StageClear).GetComponent<Image>();

        var s7 = Stage<Stage7>(s, 7);
        v = View(s7, 1);
        s7.odoriko = Drop(Btn(v, "Odoriko", s7.OnClickOdoriko), s7.OnDropOdoriko).GetComponent<Image>();
        Img(s7.odoriko.transform, "Slash", 1, false);
        Img(s7.odoriko.transform, "Flash", 1, false);
        s7.keibiin = Img(v, "Keibiin").rectTransform;
        s7.hansu = Btn(v, "Hansu", s7.OnClickHansu).GetComponent<RectTransform>();
        Btn(v, "Nondakure", s7.OnClickNondakure);
        s7.nikki = Btn(v, "Nikki", s7.OnClickNikki).gameObject;
        v = View(s7, 2);
        // MaouOdori is added with AddComponent rather than Add, so Fill does not give its art
        // fields placeholders.
        s7.maou = Btn(v, "Maou", s7.OnClickMaou).gameObject.AddComponent<MaouOdori>();
        Drop(Btn(v, "Maid", s7.OnClickMaid), s7.OnDropMaid);

        var s8 = Stage<Stage8>(s, 8);
        v = View(s8, 1);
        Drop(Btn(v, "Mizuumi", s8.OnClickMizuumi), s8.OnDropMizuumi);
        s8.sei = Img(v, "Sei").rectTransform;
        Btn(v, "Hi", s8.OnClickHi);
        Btn(v, "Kaze", s8.OnClickKaze);
        s8.ken = Btn(v, "Ken", s8.OnClickKen).gameObject;
        v = View(s8, 2);
        Drop(Btn(v, "Maid", s8.OnClickMaid), s8.OnDropMaid);

        var s9 = Stage<Stage9>(s, 9);
        v = View(s9, 1);
        Btn(v, "Murabito1", s9.OnClickMurabito1);
        Btn(v, "Murabito2", s9.OnClickMurabito2);
        Btn(v, "Murabito3", s9.OnClickMurabito3);
        Btn(v, "Murabito4", s9.OnClickMurabito4);
        s9.sontyou = Drop(Btn(v, "Sontyou", s9.OnClickSontyou), s9.OnDropSontyou).GetComponent<Image>();
        Img(s9.sontyou.transform, "Flash", 1, false);
        s9.ken = Btn(v, "Ken", s9.OnClickKen).gameObject;
        Btn(v, "Nondakure", s9.OnClickNondakure);
        // OrochiEvent is an active container holding Orochi, with its hidden Slash, and the two
        // event characters.
        s9.orochiEvent = Go(v, "OrochiEvent");
        s9.orochi = Img(s9.orochiEvent.transform, "Orochi").rectTransform;
        Img(s9.orochi, "Slash", 1, false);
        s9.eventKushina = Img(s9.orochiEvent.transform, "EventKushina").rectTransform;
        s9.eventTakeru = Img(s9.orochiEvent.transform, "EventTakeru").rectTransform;
        v = View(s9, 2);
        Drop(Btn(v, "Takeru", s9.OnClickTakeru), s9.OnDropTakeru);
        Btn(v, "Kushina", s9.OnClickKushina);

        var s10 = Stage<Stage10>(s, 10);
        v = View(s10, 1);
        s10.onnnaKishi = Btn(v, "OnnaKishi", s10.OnClickOnnaKishi).gameObject;
        s10.monban = Drop(Btn(v, "Monban", s10.OnClickMonban), s10.OnDropMonban).GetComponent<RectTransform>();
        Btn(v, "Mon", s10.OnClickMon);
        s10.slashRoot = (RectTransform)Go(v, "SlashRoot").transform;
        // Three hidden Slash images, all named Slash, under SlashRoot.
        for (int i = 0; i < 3; i++) Img(s10.slashRoot, "Slash", 1, false);

        var s11 = Stage<Stage11>(s, 11);
        v = View(s11, 1);
        Btn(v, "Waiban", s11.OnClickWaiban);
        s11.maken = Btn(v, "Maken", s11.OnClickMaken).gameObject;

        var s12 = Stage<Stage12>(s, 12);
        v = View(s12, 1);
        // The final demon king is a plain image with a drop trigger and no Button, so it reacts to
        // drops only.
        s12.maou = Drop(Img(v, "Maou"), s12.OnDropMaou).GetComponent<RectTransform>();
        Img(s12.maou, "Slash", 1, false);
        s12.girl = Img(v, "Girl").rectTransform;
        s12.kens = Go(v, "Kens").AddComponent<CanvasGroup>();
        // Ten draggable swords, Ken1 to Ken10, each with a LastKen whose stageNumber equals its
        // suffix, e.g. Ken3 has 3; LastKen is added without Add, so it gets no placeholders.
        for (int i = 1; i <= 10; i++)
        {
            var ken = Img(s12.kens.transform, "Ken" + i).gameObject;
            ken.AddComponent<Draggable>();
            ken.AddComponent<LastKen>().stageNumber = i;
        }
        s12.lastSlash = Img(v, "LastSlash", 1, false);
        s12.fukkatu = Img(v, "Fukkatu", 1, false);
        s12.skipBtn = Btn(v, "SkipBtn", s12.OnClickShouryaku).gameObject;
        // The ending is an active, opaque full-screen view with a CanvasGroup, and so is the
        // illustration inside it.
        s12.ending = Full(v, "Ending").gameObject.AddComponent<CanvasGroup>();
        s12.endingIllust = Img(s12.ending.transform, "EndingIllust").gameObject.AddComponent<CanvasGroup>();
        Txt(s12.ending.transform, "TitleLogo");
        Btn(s12.ending.transform, "TopBtn", s.OnClickTopBtn);
        Txt(s12.ending.transform, "EndLabel");
        Btn(s12.ending.transform, "ShareBtn", app.Share);
        // InfoPanel is an active button made last in view 1, so it is that view's last child.
        s12.infoPanelRoot = Btn(v, "InfoPanel", s12.OnClickInfoPanel).gameObject;
    }
}
