/*
 * Runs a stage where several coroutines, chained by bool flags, lead the odoriko to either a clear
 * or one of several ends. Talking to nondakure twice gives the dirty mirror. Answering option 0 to
 * maid while holding it sets kireinisiteAgemsuyo, and dropping the mirror on maid then gives the
 * true mirror. Dropping the true mirror on odoriko swaps her sprite and sets ramiaSyutsugen. From
 * there, clicking her leads either to her removal or to hansu appearing. Hansu hands over hiyaku,
 * and dropping hiyaku on odoriko clears the stage. Other clicks end the stage through GoToEnd or
 * BlackoutGameOver, and OnEnable restores every flag, position and component.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

public class Stage7 : Stage {
	public RectTransform keibiin;
	public RectTransform hansu;
	public Image odoriko;
	public ItemDef kitanaiKagamiDef;
	public ItemDef sinjitsunoKagamiDef;
	public ItemDef nikkiDef;
	public ItemDef hiyakuDef;
	bool nondakure1 = false;
	bool kitanaiKagamiMoratta = false;
	bool kireinisiteAgemsuyo = false;
	bool sinjitsunoKagamiMoratta = false;
	bool ramiaSyutsugen = false;
	bool ramiaTaosita = false;
	bool hansuSyutsugen = false;
	bool hiyakuMoratta = false;
	/// <summary>
	/// Nullable so each X is read from the scene only on the first enable. Later enables compare
	/// against these stored values instead of positions that the stage itself has moved.
	/// </summary>
	float? originalKeibiinX = null;
	float? originalHansuX = null;
	public Sprite odorikoSprite;
	public Sprite ramiaSprite;
	public Sprite keibiinKao;
	public Sprite nondakureKao;
	public Sprite odorikoKao;
	public Sprite ramiaKao;
	public Sprite hansuKao;
	public Sprite maouKao;
	public Sprite maidKao;
	public Sprite yuushaKao;
	public MaouOdori maou;
	public Sprite[] flashes;
	public Sprite[] slashes;
	public GameObject nikki;

	void OnEnable() {
		nondakure1 = false;
		kitanaiKagamiMoratta = false;
		kireinisiteAgemsuyo = false;
		sinjitsunoKagamiMoratta = false;
		ramiaSyutsugen = false;
		ramiaTaosita = false;
		hansuSyutsugen = false;
		hiyakuMoratta = false;
		if (originalKeibiinX == null) {
			originalKeibiinX = keibiin.anchoredPosition.x;
		}
		// Keibiin is placed at an X equal to the screen manager's width and hidden, and
		// ShowKeibiin later slides it back to the cached X.
		keibiin.anchoredPosition = new Vector2 (stageScreenMgr.GetComponent<RectTransform> ().sizeDelta.x, 0);
		if (originalHansuX == null) {
			originalHansuX = hansu.anchoredPosition.x;
		} else {
			// On every enable after the first, hansu's X is restored, because DropOdoriko moves it
			// 50 units left.
			hansu.anchoredPosition = new Vector2 ((float)originalHansuX, hansu.anchoredPosition.y);
		}
		hansu.gameObject.SetActive (false);
		keibiin.gameObject.SetActive (false);
		odoriko.gameObject.SetActive (true);
		odoriko.SetAlpha (1);
		odoriko.sprite = odorikoSprite;
		// DropOdoriko destroys this MaouOdori when the mirror is used, so it is added again here
		// for a replay.
		if (odoriko.GetComponent<MaouOdori> () == null) {
			odoriko.gameObject.AddComponent<MaouOdori>();
		}
		nikki.SetActive (true);
	}

	public void OnClickOdoriko() {
		Novel (ClickOdoriko ());
	}

	IEnumerator ClickOdoriko() {
		// After hansu appears or odoriko is removed, clicking her does nothing.
		if (hansuSyutsugen) {
			yield break;
		}
		if (ramiaTaosita) {
			yield break;
		}
		if (ramiaSyutsugen) {
			// Once the true mirror has been used, a click starts the ClickRamia choice instead of
			// the keibiin end.
			yield return StartCoroutine(ClickRamia());
			yield break;
		} else {
			yield return Seq (odoriko.GetComponent<MaouOdori> ().Modoru ());
			yield return ShowKeibiin ("お客さん、踊り子をさわるのは困りますよ。");
		}
	}

	IEnumerator ClickRamia() {
		yield return Msg ("うぅ･･･まさか正体がばれるなんて･･･あなたは勇者なの？", ramiaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("そう、なら私を退治にしにきたのかしら･･･", ramiaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Options (new string[] {"はい", "いいえ"});
		HideMsgPanel ();
		// Index 0 plays the slash frames 0.02 seconds apart, fades odoriko out over 0.5 seconds
		// and sets ramiaTaosita. Index 1 fades hansu in over 1 second and sets hansuSyutsugen,
		// which makes hansu clickable for hiyaku.
		if (selectedOptionIndex == 0) {
			yield return new WaitForSeconds (0.2f);
			App.instance.PlaySE (App.instance.kendeKiruSE);
			var slash = odoriko.transform.Find ("Slash").GetComponent<Image> ();
			slash.gameObject.SetActive (true);
			yield return Anim(slash, slashes, 0.02f);
			slash.gameObject.SetActive (false);
			var seq = DOTween.Sequence ();
			seq.Append (odoriko.DOFade (0, 0.5f));
			yield return Seq (seq);
			odoriko.gameObject.SetActive (false);
			ramiaTaosita = true;
		} else if (selectedOptionIndex == 1) {
			yield return Msg ("私を退治しないの･･･？勇者って不思議な人なのね。", ramiaKao, NewNovelScreenMgr.FaceType.Right, true);
			hansu.gameObject.SetActive (true);
			var seq = DOTween.Sequence ();
			var hansuImage = hansu.GetComponent<Image> ();
			hansuImage.SetAlpha (0);
			seq.Append (hansuImage.DOFade (1, 1));
			yield return Seq (seq);
			hansuSyutsugen = true;
		}
	}

	IEnumerator ShowKeibiin(string msg) {
		keibiin.gameObject.SetActive (true);
		var seq = DOTween.Sequence ();
		// Moves to the X read from anchoredPosition in OnEnable, using a local-position tween.
		seq.Append (keibiin.DOLocalMoveX ((float)originalKeibiinX, 0.5f));
		yield return Seq (seq);
		yield return Msg (msg, keibiinKao, NewNovelScreenMgr.FaceType.Right, true);
		// Every call ends the stage at OSAWARI after the message.
		yield return stageScreenMgr.GoToEnd (Ends.EndType.OSAWARI);
	}

	IEnumerator DropOdoriko() {
		// The branch order matters. Hiyaku can only be received after hansu appears, which needs
		// ramiaSyutsugen, so this check must come before the ramiaSyutsugen check or that branch
		// would block it.
		if (hiyakuMoratta) {
			var hiyakuUse = stageScreenMgr.UseItem (hiyakuDef.itemName, true);
			if (!hiyakuUse) {
				yield break;
			}
			App.instance.StopBGM ();
			App.instance.PlaySE (App.instance.kaifukuSE);
			// Restores the odoriko sprite that the mirror branch swapped out, with the flash
			// frames played over the change 0.03 seconds apart.
			odoriko.sprite = odorikoSprite;
			var flash = odoriko.transform.Find ("Flash").GetComponent<Image> ();
			flash.gameObject.SetActive (true);
			yield return Anim(flash, flashes, 0.03f);
			flash.gameObject.SetActive (false);

			yield return new WaitForSeconds (0.5f);
			yield return Msg ("うそ･･･もう幻術は使ってないのに･･･", odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return new WaitForSeconds (0.5f);
			App.instance.PlayBGM (App.instance.kaiketuBGM);
			yield return Msg ("これで、僕と結婚してもらえますね。", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("なんで、こんな薬を。私がモンスターだってことがわかってたの？", odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("途中で気づいたんですよ。あなたと会うときなんか蛇臭いなって思って。", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return new WaitForSeconds (0.5f);
			yield return Msg ("失礼ね、でも･･･好き。", odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
			// SetRelative makes -50 an offset from hansu's current X, not a target, which is why
			// OnEnable restores the cached X.
			yield return Seq (DOTween.Sequence ().Append (hansu.DOLocalMoveX (-50, 1).SetRelative()));
			yield return Msg ("ラミアさん！", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return new WaitForSeconds (0.5f);
			yield return Msg ("なんかお邪魔虫っぽいから･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
			yield return Msg ("待ってください！そういえばこれ道中拾った聖剣です。よかったら勇者様が使ってください！", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
			stageScreenMgr.StageClear ();
		} else if (ramiaSyutsugen) {
			yield break;
		} else {
			bool use = stageScreenMgr.UseItem (sinjitsunoKagamiDef.itemName, true);
			if (!use) {
				yield break;
			}

			// Modoru runs to completion before the component is destroyed. The sprite swap and
			// ramiaSyutsugen follow only if UseItem succeeded.
			yield return Seq (odoriko.GetComponent<MaouOdori> ().Modoru ());
			Destroy (odoriko.GetComponent<MaouOdori> ());
			App.instance.PlaySE (App.instance.kaifukuSE);
			odoriko.sprite = ramiaSprite;
			var kagamiFlash = odoriko.transform.Find ("Flash").GetComponent<Image> ();
			kagamiFlash.gameObject.SetActive (true);
			yield return Anim(kagamiFlash, flashes, 0.03f);
			kagamiFlash.gameObject.SetActive (false);
			ramiaSyutsugen = true;
		}
	}

	public void OnDropOdoriko() {
		Novel (DropOdoriko ());
	}

	IEnumerator GameOverNikki() {
		yield return Msg ("今日もとても楽しかった。大勢の人をたくさん楽しませて、踊ることができる日がくるなんて、とてもうれしい。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("ラミアの私が幻術を使って、踊り子をするなんて、もしもばれたら、きっと退治されてしまうだろうけど、", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("今はせめてこの幸せな瞬間が少しでも長く続くことを祈ります。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return new WaitForSeconds (0.5f);
		yield return Msg ("そういえば、常連のお客さんで騎士のハンスさんからプロポーズされたわ。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("とてもすてきな人で、私がモンスターじゃなければ、あの人とも一緒になれたのかしら。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("モンスターの私ではあの人のそばにはいれないから、断ったけど、ハンスさんが幸せになってくれることを神様にお祈りします。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("モンスターの私の願いなんて聞いてもらえないかもしれないけど。", null, NewNovelScreenMgr.FaceType.None, true);
	}

	/// <summary>
	/// Picking up the nikki always ends the stage: the item is given first, then BlackoutGameOver
	/// plays GameOverNikki as its narration.
	/// </summary>
	IEnumerator ClickNikki() {
		nikki.SetActive (false);
		yield return GetItem (nikkiDef);
		yield return BlackoutGameOver (stageScreenMgr, Ends.EndType.RAMIA_NIKKI, GameOverNikki ());
	}

	public void OnClickNikki() {
		Novel (ClickNikki ());
	}


	IEnumerator ClickHansu() {
		// hiyakuMoratta blocks repeat handouts once hiyaku is given.
		if (hiyakuMoratta) {
			yield break;
		}
		yield return Msg ("はぁ、はぁ･･･やっと見つけたんだ。モンスターが人間になれる薬を･･･", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("でも、これをモンスターに使用できるのは勇者だけらしい。", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("何！？あなたが勇者なのか！？", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("頼む！！これを彼女に使ってくれ！！", hansuKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return GetItem (hiyakuDef);
		hiyakuMoratta = true;
	}

	public void OnClickHansu() {
		Novel (ClickHansu ());
	}


	IEnumerator ClickNondakure() {
		// After the mirror has been used, nondakure only gives this one reaction.
		if (ramiaSyutsugen) {
			yield return Msg ("ば、化け物じゃねーか！！　金返せーーー！！", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield break;
		}
		// Trace: on the first click nondakure1 is false, so the plain talk plays and the flag is
		// set. On the second click both flags are false after the first, so the else branch gives
		// the dirty mirror. From the third click on, kitanaiKagamiMoratta sends it back to the
		// plain talk.
		if (!nondakure1 || kitanaiKagamiMoratta) {
			if (!nondakure1) {
				nondakure1 = true;
			}
			yield return Msg ("うぃー、最高じゃー踊り子のラミアちゃんは最高やー！\n昼間から酒飲んで、踊り子の踊り見て、", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("こんなに幸せな人生ってしあわせー。", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
		} else {
			kitanaiKagamiMoratta = true;
			yield return Msg ("うぃー、そういえばさっき道でなんか汚い鏡拾ったんだ。", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("ゴミみたいだけど、よかったらやるよ", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return GetItem (kitanaiKagamiDef);
		}

	}

	public void OnClickNondakure() {
		Novel (ClickNondakure ());
	}

	IEnumerator ClickMaou() {
		// Any click on maou waits for its Modoru sequence, then ends the stage at MAOU.
		yield return Seq (maou.Modoru ());
		yield return Msg ("み、見たなぁーーーー！！！", maouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return stageScreenMgr.GoToEnd (Ends.EndType.MAOU);
	}

	public void OnClickMaou() {
		Novel (ClickMaou ());
	}

	IEnumerator ClickMaid() {
		if (kireinisiteAgemsuyo) {
			yield break;
		}
		yield return Msg ("魔王様の踊りって楽しいですよね。", maidKao, NewNovelScreenMgr.FaceType.Right);
		yield return Options (new string[] {"はい", "いいえ"});
		// Option 0 only unlocks the mirror cleaning if the dirty mirror was already received.
		// Otherwise maid can be asked again.
		if (selectedOptionIndex == 0) {
			yield return Msg ("ですよね！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
			if (kitanaiKagamiMoratta) {
				yield return new WaitForSeconds (0.25f);
				yield return Msg ("あれ？その鏡なんですか？ずいぶん汚いですね。", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return Msg ("よかったら私が綺麗にしてあげます。", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				kireinisiteAgemsuyo = true;
			}
		} else if (selectedOptionIndex == 1) {
			yield return Msg ("魔王が踊ってるからって、楽しくないとか、勇者のくせに器小さいですね。", maidKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("そんな子供に育てた覚えはありません！！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return new WaitForSeconds (0.2f);
			App.instance.PlaySE (App.instance.hirateSE);
			// Shakes this stage's own RectTransform for 1 second with strength 30 before going to
			// the MAID_KOWAI end.
			yield return Seq (DOTween.Sequence ().Append(this.GetComponent<RectTransform>().DOShakePosition (1, 30)));
			yield return new WaitForSeconds (0.5f);
			yield return Msg ("メイドは怒らせると怖い･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
			yield return stageScreenMgr.GoToEnd (Ends.EndType.MAID_KOWAI);
		}
	}

	public void OnClickMaid() {
		Novel (ClickMaid ());
	}




	IEnumerator DropMaid() {
		// Needs kireinisiteAgemsuyo from ClickMaid and runs only once. The true mirror is given
		// only if the dirty mirror is actually used.
		if (sinjitsunoKagamiMoratta) {
			yield break;
		}
		if (!kireinisiteAgemsuyo) {
			yield break;
		}
		var use = stageScreenMgr.UseItem (kitanaiKagamiDef.itemName, true);
		if (!use) {
			yield break;
		}
		yield return GetItem (sinjitsunoKagamiDef);
		sinjitsunoKagamiMoratta = true;
	}

	public void OnDropMaid() {
		Novel (DropMaid ());
	}
}
