using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using SWorker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class App : MonoBehaviour {

	public TitleScreenMgr titleScreenMgr;
	public NewNovelScreenMgr newNovelScreenMgr;

	// 音声
	public static bool enabledAudio = true;
	public static App instance;
	public AudioSource[] sources;
	public AudioClip hanyouBGM, sabisiiMuraBGM, bossBGM, sentouBGM, titleBGM, kaiketuBGM,
				kengaOretatokiSE, naguruSE, kaifukuSE, manukeSE, kendeKiruSE, yadoyaSE, okorareruSE, hirateSE, bodyblowSE,
				posiBtnSE, closeBtnSE, msgClickSE, itemGetSE, clearSE, gameoverSE, penkiSE, taositaSE, takeruKakuseiSE,
				poisonSE, lastKenSE, lastKen2SE, chantSE, kigaeSE, maouKoeSE, ruraSE;

	// その他
	public bool skipOpening;
	public bool enableLog;
	public bool showDebugMenu;
	public bool skipMsg;

	// 進捗度
	public static int clearedStageNumber = 0;
	public static bool opMita = false;
	private const string PREF_CLEARED_STAGE_NUMBER = "ClearedStageNumber";
	private const string PREF_ENABLED_AUDIO = "EnabledAudio";
	private const string PREF_OP_MITA = "OpMita";
	public const string PREF_END = "End-";
	public static Dictionary<Ends.EndType, bool> endStatuses = new Dictionary<Ends.EndType, bool>();
	public const string PREF_SYUTUGEN_ZUMI_NEW_OP = "AllEnd";
	[HideInInspector]
	public Ends ends;

	public Texture2D sukusyo;
    public GameObject loading;
	
	// AdMob
	private GoogleMobileAds.Api.BannerView bannerView;
	private GoogleMobileAds.Api.InterstitialAd interstitial;

	// ログ出力
	public void Log(object message) {

		if (!enableLog) return;
		
		Debug.Log(message);
	}

	void Awake()
    {
		loading.SetActive(true);
	}

	void Start() {
		Invoke("OnStartApp", 0.1f);
	}

	// ゲーム起動時
	void OnStartApp () {
		StartCoroutine(_OnStartApp());
	}

	IEnumerator _OnStartApp() {
		instance = this;
		
		ends = new Ends();

		// 設定を読み込む
		if (PlayerPrefs.HasKey(PREF_ENABLED_AUDIO) && PlayerPrefs.GetInt(PREF_ENABLED_AUDIO) != 1) {
			SaveEnabledAudio(false);
		} else {
			SaveEnabledAudio(true);
		}
		
		// クリア状況を読み込む
		clearedStageNumber = PlayerPrefs.HasKey(PREF_CLEARED_STAGE_NUMBER) ? PlayerPrefs.GetInt(PREF_CLEARED_STAGE_NUMBER) : 0;

		// OP見たかどうか
		opMita = PlayerPrefs.HasKey(PREF_OP_MITA) ? true : false;
		
		// エンド状況を読み込む
		foreach (Ends.EndType endType in Enum.GetValues(typeof(Ends.EndType))) {
			var end = ends.Get(endType);
			bool endStatus = PlayerPrefs.GetInt(PREF_END+end.title, -1) == 1;
			App.endStatuses[endType] = endStatus;
		}

		// NewNovelScreenMgrを使用可能に
		NewNovelScreenMgr.instance = newNovelScreenMgr;

		// NewNovelScreenMgrオブジェクト側を初期化開始
		newNovelScreenMgr.Init();

		// TVScreenMgrオブジェクトを有効化
		titleScreenMgr.gameObject.SetActive(true);

		// TVScreenMgrオブジェクト側を初期化開始
		titleScreenMgr.Init();

		// TVScreenMgrオブジェクト側の、起動時に実行されるメソッドを実行
		titleScreenMgr.stageScreenMgr.OnStartApp();

		// TVScreenMgrオブジェクト側の、初期化時に実行されるメソッドを実行
		titleScreenMgr.stageScreenMgr.Init();
		
		// なぜか、これを待たないとTweet用画像の保存が失敗するので、とりあえず埋めとく
		yield return new WaitForEndOfFrame();
			
		// シェア用画像の保存
		string ex = ".png";
		string imagePath = Application.persistentDataPath + "/sukusyo" + ex;
		if (!File.Exists(imagePath))
		{
			var tex = sukusyo;
			var bytes = (ex == ".png") ? tex.EncodeToPNG() : tex.EncodeToJPG();
			File.WriteAllBytes(imagePath, bytes);
		}

		// とりあえず1フレーム待つ
		yield return new WaitForEndOfFrame();
		
		// AdMob
		RequestBanner();
		RequestInterstitial();

		// とりあえず1フレーム待つ
		yield return new WaitForEndOfFrame();

        loading.SetActive(false);
	}
	
	private int CalculateBannerHeight() {
		int density = Mathf.RoundToInt(Screen.dpi / 160);
		int pxHeight = 0;
		
		if (Screen.height < 400 * density) {
			// the smart banner is 32 dp tall when the screen is less than 400dp tall
			pxHeight = 32 * density;
		} else if (Screen.height <= 720 * density) {
			// in this case, the smart banner is 50 dp tall
			pxHeight = 50 * density;
		} else {
			// otherwise, the smart banner is 90 dp tall
			pxHeight = 90 * density;
		}
		return pxHeight;
	}

	public void SaveClearedStage(int stageNumber) {
		
		if (clearedStageNumber >= stageNumber) return;
		
		clearedStageNumber = stageNumber;
		PlayerPrefs.SetInt(PREF_CLEARED_STAGE_NUMBER, stageNumber);
		
		SavePrefs();
	}

	public void SaveEnabledAudio(bool enabled) {
		enabledAudio = enabled;
		
		if (enabledAudio) {
			sources[0].volume = 0.34f;
			sources[1].volume = 0.9f;
		} else {
			sources[0].volume = 0f;
			sources[1].volume = 0f;
		}

		int value = (enabled) ? 1 : -1;
		PlayerPrefs.SetInt(PREF_ENABLED_AUDIO, value);

		SavePrefs();
	}

	public void SaveEnd(Ends.EndType endType, bool value = true) {
		if (App.endStatuses[endType]) return;
		
		var end = ends.Get(endType);
		
		App.endStatuses[endType] = value;
		int intValue = value ? 1 : -1;
		PlayerPrefs.SetInt(PREF_END + end.title, intValue);
		
		SavePrefs();
	}

	// エンドを見た状態にする
	public void TestSaveEnd() {
		foreach (Ends.EndType endType in Enum.GetValues(typeof(Ends.EndType))) {
			if (endType == Ends.EndType.TRUE || endType == Ends.EndType.NORMAL) continue;
			SaveEnd(endType, true);
		}
	}

	// OP見た状態にする
	public void SaveOpMita() {
		if (opMita) return;

		opMita = true;
		PlayerPrefs.SetInt(PREF_OP_MITA, 1);
		SavePrefs();
	}

	// SaveDataを削除してタイトルへ
	public void DeleteSaveData() {
		PlayerPrefs.DeleteAll();
		SceneManager.LoadScene("main");
	}

	private void SavePrefs() {
		PlayerPrefs.Save();
	}

	public void PlaySE(AudioClip clip) {
		sources[1].clip = clip;
		sources[1].PlayOneShot(clip);
	}

	public void PlayBGM(AudioClip clip) {
		sources[0].clip = clip;
		sources[0].Play();
	}

	public void StopBGM() {
		sources[0].Stop();
	}

	public Tweener FadeoutBGM(float dur) {
		return sources[0].DOFade(0, dur);
	}

	public Tweener FadeinBGM(float dur) {
		return sources[0].DOFade(0.34f, dur);
	}

	public static string url {
		get {
			if (Application.platform == RuntimePlatform.Android) {
				// Android
				return "https://app.example/android";
			} else if(Application.platform == RuntimePlatform.IPhonePlayer) {
				// iPhone
				return "https://app.example/ios";
			}
			
			return string.Empty;
		}
	}

	public void Share() {
		var text = "勇者が魔王に聖剣隠された！ - 脱出ゲーム\niOS https://app.example/ios\nAndroid https://app.example/android";
		string ex = ".png";
		string imagePath = Application.persistentDataPath + "/sukusyo" + ex;
		Action<SocialWorkerResult> callback = (SocialWorkerResult result) => {
		};

		SocialWorker.PostTwitter(text, imagePath, callback);
	}

	public void RequestBanner() {
		var adUnitId = string.Empty;
#if UNITY_ANDROID
		adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_AD_UNIT_ID";
#elif UNITY_IPHONE
		adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_AD_UNIT_ID";
#else
		adUnitId = "unexpected_platform";
#endif

        // Create a smart banner at the bottom of the screen.
		bannerView = new GoogleMobileAds.Api.BannerView(adUnitId, GoogleMobileAds.Api.AdSize.SmartBanner, GoogleMobileAds.Api.AdPosition.Bottom);

		// Create an empty ad request.
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();

		// Load the banner with the request.
		bannerView.LoadAd(request);
	}
	
	public void RequestInterstitial() {
		if (interstitial != null && interstitial.IsLoaded()) {
			interstitial.Show();
			interstitial.Destroy();
		}
		var adUnitId = string.Empty;
		#if UNITY_ANDROID
				adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_AD_UNIT_ID";
		#elif UNITY_IPHONE
				adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_AD_UNIT_ID";
		#else
				adUnitId = "unexpected_platform";
		#endif

        // Initialize an InterstitialAd.
        interstitial = new GoogleMobileAds.Api.InterstitialAd(adUnitId);
        // Create an empty ad request.
        GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
        // Load the interstitial with the request.
        interstitial.LoadAd(request);
	}
	
	// デストロイ時に呼ばれる
	void OnDestroy() {
		if (bannerView != null) {
			bannerView.Destroy();
		}
		if (interstitial != null) {
			interstitial.Destroy();
		}
	}
}
