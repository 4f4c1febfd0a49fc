/*
 * Runs a stage as coroutines that click and drop handlers start through Novel, with three bool
 * flags carrying progress between them. The food item is picked up by clicking it and then dropped
 * on shoujo, which sets foodKabuseta and adds a second option to ClickShoujo. Choosing that option
 * turns shoujo into an item. Dropping that item on the yadoya plays a fade-to-black scene and a
 * final choice. That choice either goes to an end through GoToEnd or reveals seiken and sets
 * tomatta. OnEnable resets every flag and visual so the stage can be played again.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

public class Stage6 : Stage {
	public ItemDef foodDef;
	public ItemDef shoujoDef;
	public GameObject food;
	public Image shoujo;
	public Image kishidan;
	public Image seiken;
	public GameObject shoujoFood;
	bool tasuketa = false;
	bool foodKabuseta = false;
	bool tomatta = false;
	public Sprite yuushakao;
	public Sprite mazokukao;
	public Sprite yadoyaKao;
	public Sprite kishidanKao;

	/// <summary>
	/// Nullable so the first OnEnable can tell that no scale has been captured yet. It holds the
	/// scale kishidan has in the scene, which DropYadoya tweens back to from the Vector3.one set in
	/// OnEnable.
	/// </summary>
	Vector3? originalKishidanScale = null;

	void OnEnable() {
		// Captured only once, because every enable then sets the scale to Vector3.one; reading it
		// on a later enable would store Vector3.one and the tween in DropYadoya would have nothing
		// to grow to.
		if (originalKishidanScale == null) {
			originalKishidanScale = kishidan.GetComponent<RectTransform> ().localScale;
		}
		kishidan.GetComponent<RectTransform> ().localScale = Vector3.one;
		food.SetActive(true);
		tasuketa = false;
		foodKabuseta = false;
		tomatta = false;
		shoujo.gameObject.SetActive(true);
		shoujoFood.SetActive(false);
		food.SetActive(true);
		kishidan.gameObject.SetActive(false);
		// Alpha is zeroed as well as deactivating the object, so the DOFade calls in DropYadoya
		// start from invisible.
		kishidan.SetAlpha (0);
		seiken.gameObject.SetActive(false);
		seiken.SetAlpha (0);
	}
	
	public override void OnStart() {
		Novel (Op ());
	}
	
	IEnumerator Op() {
		
		yield return Msg ("ちょっと疲れたな･･･どこか近くの宿屋で休むか･･･", yuushakao, NewNovelScreenMgr.FaceType.Left, true);
		yield return new WaitForSeconds (0.5f);
		yield return Msg ("あれは？少女が倒れている？", yuushakao, NewNovelScreenMgr.FaceType.Left, true);
	}

	public void OnClickShoujo() {
		Novel (ClickShoujo ());
	}

	IEnumerator ClickShoujo() {
		// tasuketa is only set at the end of the rescue path, so once shoujo has been taken this
		// handler does nothing.
		if (tasuketa) {
			yield break;
		}
		yield return Msg ("うぅ･･･いたいよぉ。", mazokukao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("この頭の角は魔族か･･･？どうやら人間にやられたみたいだな。かわいそうに。", yuushakao, NewNovelScreenMgr.FaceType.Left, false);
		var options = new List<string>();
		options.Add ("放置する");
		// Index 0 is always the leave option. Without the food placed it is the only option, so
		// selectedOptionIndex must be 0 and the game-over branch below is taken.
		if (foodKabuseta) {
			options.Add("助ける");
		}
		yield return Options(options.ToArray());
		HideMsgPanel ();
		if (selectedOptionIndex == 0) {
			// The game-over runs GameOverTodome as its closing narration and the coroutine stops,
			// so shoujo stays on screen.
			yield return BlackoutGameOver (stageScreenMgr, Ends.EndType.HOUTI, GameOverTodome ());
			yield break;
		}
		yield return Msg ("このフードをかぶせておけば、魔族だとはわからないだろう･･･", yuushakao, NewNovelScreenMgr.FaceType.Left, true);
		yield return Msg ("まってろ今宿屋につれていってやるからな。", yuushakao, NewNovelScreenMgr.FaceType.Left, true);
		// Shoujo leaves the scene before she is handed over as an item, and tasuketa is set only
		// after GetItem finishes.
		shoujo.gameObject.SetActive (false);
		yield return GetItem (shoujoDef);
		tasuketa = true;
	}

	public void OnDropShoujo() {
		// Runs directly instead of through Novel because it shows no dialogue. foodKabuseta
		// becomes true only when UseItem reports success, and a second drop after that is ignored.
		if (foodKabuseta) {
			return;
		}
		var use = stageScreenMgr.UseItem (foodDef.itemName, true);
		if (!use) {
			return;
		}
		foodKabuseta = true;
		shoujoFood.SetActive (true);
	}

	IEnumerator GameOverTodome() {
		yield return Msg ("傷ついた少女を無視して去った後、勇者は罪悪感から悪夢に苛まれた。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("そして旅の途中偶然であった少女の母親に自らの命を差し出した。", null, NewNovelScreenMgr.FaceType.None, true);
	}


	public void OnClickFood() {
		Novel (ClickFood ());
	}

	IEnumerator ClickFood() {
		food.SetActive (false);
		yield return GetItem (foodDef);
	}

	public void OnClickYadoya() {
		Novel (ClickYadoya ());
	}
	
	IEnumerator ClickYadoya() {
		if (tomatta) {
			yield break;
		}
		// tomatta is set only at the end of DropYadoya, so after that this dialogue no longer
		// plays.
		yield return Msg ("うちの宿屋は女性と二人でとまるお客さん専用だよ。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("べ、別にラブ的なそういういかがわしいお店じゃないんだからねっ。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("うちで休むと疲れどころかどんなダメージも吹っ飛ぶよ。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnDropYadoya() {
		Novel (DropYadoya ());
	}

	IEnumerator DropYadoya() {
		if (tomatta) {
			yield break;
		}
		// The second argument is false here, while every other UseItem call in these stages passes
		// true.
		var use = stageScreenMgr.UseItem (shoujoDef.itemName, false);
		if (!use) {
			yield break;
		}
		yield return Msg ("お、お客さん！あんたそういう趣味なの･･･まぁ、別にいいけど･･･", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("宿屋で休む", null, NewNovelScreenMgr.FaceType.None, false);
		yield return Options (new string[] {"はい", "いいえ"});
		HideMsgPanel ();
		// Choosing index 1 ends the coroutine here, after UseItem above has already been called.
		if (selectedOptionIndex == 1) {
			yield break;
		}
		var filterImage = stageScreenMgr.alphaFilter.GetComponent<Image> ();
		filterImage.gameObject.SetActive (true);
		// The filter starts as fully transparent black and then fades to opaque over 2 seconds.
		// The BGM fade is added with Join so it runs in parallel, and only when audio is enabled.
		filterImage.color = new Color32 (0, 0, 0, 0);
		var seq = DOTween.Sequence();
		seq.Append (filterImage.DOFade (1, 2f));
		if (App.enabledAudio) {
			seq.Join (App.instance.FadeoutBGM (1));
		}
		yield return Seq (seq);
		yield return new WaitForSeconds (1);

		yield return Msg ("勇者様･･･魔族の私を助けてくれてありがとうございます。", mazokukao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("いつか必ずお礼をしますね。", mazokukao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("気にするな・・・", yuushakao, NewNovelScreenMgr.FaceType.Left, true);
		yield return new WaitForSeconds (1);
		App.instance.PlaySE (App.instance.yadoyaSE);
		// The screen stays black for 1 second, then the sound effect plays, then another 8 seconds
		// pass before the fade back.
		yield return new WaitForSeconds (8);

		// Reverse of the fade above. The filter is deactivated only after it is clear again, so it
		// does not stay over the stage.
		seq = DOTween.Sequence();
		seq.Append (filterImage.DOFade (0, 2f));
		if (App.enabledAudio) {
			seq.Join (App.instance.FadeinBGM (1));
		}
		yield return Seq (seq);
		filterImage.gameObject.SetActive (false);
		yield return new WaitForSeconds (0.5f);

		yield return Msg ("ゆうべはおたのしみでしたね。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return Options (new string[] {"はい", "いいえ"});
		HideMsgPanel ();
		if (selectedOptionIndex == 0) {
			// Index 0: over 1 second kishidan fades from alpha 0 to 1 and scales from Vector3.one
			// to the cached original scale, then the stage goes to the HENTAI end.
			kishidan.gameObject.SetActive(true);
			seq = DOTween.Sequence();
			seq.Append(kishidan.DOFade(1, 1));
			// .Value relies on OnEnable having already stored the scale.
			seq.Join(kishidan.GetComponent<RectTransform>().DOScale(originalKishidanScale.Value, 1));
			yield return Seq(seq);
			yield return Msg("とんでもないやつだ！！こんなかわいい少女と･･･うらや･･･変態勇者め！！", kishidanKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return stageScreenMgr.GoToEnd (Ends.EndType.HENTAI, true);
			yield break;
		}

		yield return Msg ("え！？じゃあ、ただ単に傷ついた少女を助けてあげただけだったんですか！？", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("なんてお人好しな勇者でしょう･･･一生童貞っぽい。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return new WaitForSeconds (0.5f);
		yield return Msg ("そういえば勇者様が寝てる間にこの剣をあなたに渡してくれってお客さんが来てましたよ。", yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
		seiken.gameObject.SetActive (true);
		seq = DOTween.Sequence();
		seq.Append (seiken.DOFade (1, 1));
		yield return Seq (seq);
		// Set last, so both yadoya handlers stop responding only after seiken has been revealed.
		tomatta = true;
	}
	
}
