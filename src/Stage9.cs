/*
 * Runs one village stage as clickable scenes and item drops that play dialogue coroutines through
 * the base Stage helpers. Two flags carry progress between handlers: handing the ken item to
 * Takeru sets kenWatashita, and the Nondakure scene sets kagamiOmoidashita after granting the
 * mirror item. Dropping the mirror on the village chief plays the long fight scene, which branches
 * on kenWatashita into a hostage game over or a stage clear. OnEnable restores the positions,
 * alpha and sprite that the fight scene changes, so the stage can be replayed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Stage whose handlers are wired to scene objects; each public OnClick/OnDrop method starts the
/// matching coroutine through Novel.
/// </summary>
public class Stage9:Stage{

	public GameObject ken;
	public GameObject orochiEvent;
	public RectTransform orochi;
	public RectTransform eventKushina;
	public RectTransform eventTakeru;

	public ItemDef kenDef;
	public ItemDef sinjitsunoKagamiDef;

	/// <summary>
	/// Progress flags; OnEnable clears both, so progress lasts only while the stage stays enabled.
	/// </summary>
	bool kenWatashita;
	bool kagamiOmoidashita;
	/// <summary>
	/// Null until the first OnEnable records the scene's starting value; later enables use the
	/// stored value to undo the tweens of an earlier run.
	/// </summary>
	float? originalOrochiY;
	float? originalEventKushinaY;
	float? originalEventTakeruX;

	/// <summary>
	/// Resets the stage for a fresh play: flags off, the ken pickup shown again, the fight overlay
	/// hidden, and tweened positions restored on just the axis each tween moves.
	/// </summary>
	void OnEnable () {
		this.kenWatashita = false;
		this.kagamiOmoidashita = false;
		ken.SetActive (true);
		this.orochiEvent.SetActive (false);
		if (originalOrochiY == null) {
			originalOrochiY = orochi.anchoredPosition.y;
		} else {
			orochi.anchoredPosition = new Vector2 (orochi.anchoredPosition.x, originalOrochiY.Value);
		}
		if (originalEventKushinaY == null) {
			originalEventKushinaY = eventKushina.anchoredPosition.y;
		} else {
			eventKushina.anchoredPosition = new Vector2 (eventKushina.anchoredPosition.x, originalEventKushinaY.Value);
		}
		if (originalEventTakeruX == null) {
			originalEventTakeruX = eventTakeru.anchoredPosition.x;
		} else {
			eventTakeru.anchoredPosition = new Vector2 (originalEventTakeruX.Value, eventTakeru.anchoredPosition.y);
		}

		// The fight ends by fading Orochi's image to zero alpha, so it is made opaque again here.
		Globals.SetAlpha (this.orochi.GetComponent<Image> (), 1f);
		// Undoes the swap DropSontyou makes to orochiSprite at scale 0.9, returning to the chief
		// sprite at half scale.
		sontyou.sprite = this.sontyouSprite;
		sontyou.SetNativeSize ();
		sontyou.transform.localScale = new Vector3 (0.5f, 0.5f);
	}

	public void OnClickMurabito1() {
		MsgNovel ("ここはオロチ様の村だよ･･･", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickMurabito2() {
		MsgNovel ("おまえよそ者か･･･？えらいときにきたもんだ･･･", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}	
	public void OnClickMurabito3() {
		MsgNovel ("悲しいけど、生け贄を捧げないと村がオロチ様に滅ぼされるし･･･", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickMurabito4() {
		MsgNovel ("悪いことばかりじゃないんだぜ、生け贄を捧げると、村に作物が育つようになるんだ。", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}

	public void OnClickSontyou() {
        Novel(ClickSontyou());
	}
	IEnumerator ClickSontyou() {
		yield return Msg ("あなたは勇者か･･･？　村に何の用ですか？", sontyouKao, NewNovelScreenMgr.FaceType.Right, false);
		// A single option, so the player can only confirm before the chief's reply.
		yield return Options (new string[] {"生け贄なんてやめろ"});
		HideMsgPanel ();
		yield return Msg ("私たちだって好きでしているわけではない。", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("この寂れた村は生け贄を捧げなければ、オロチに滅ぼされてしまうのだ、", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("ここを離れてものたれ死ぬだけ･･･私たちにどうしろというのだ。", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnDropSontyou() {
        Novel(DropSontyou());
	}
	IEnumerator DropSontyou() {
        // Nothing happens unless the held item matches the mirror's name and UseItem succeeds.
        bool use = this.stageScreenMgr.UseItem(this.sinjitsunoKagamiDef.itemName);
        if (use == false) {
			yield break;
		}

		App.instance.PlaySE (App.instance.kaifukuSE);
		sontyou.sprite = this.orochiSprite;
		sontyou.SetNativeSize ();
		sontyou.transform.localScale = new Vector3 (0.9f, 0.9f, 1f);

        // The flash child is shown only while its frame animation plays, then hidden again.
        Image flash = this.sontyou.transform.Find("Flash").GetComponent<Image>();
		flash.gameObject.SetActive (true);
		yield return this.Anim (flash, this.flashes, 0.04f);
		flash.gameObject.SetActive (false);

		yield return new WaitForSeconds (1f);

		App.instance.PlayBGM (App.instance.sentouBGM);

        Image filterImage = this.stageScreenMgr.alphaFilter.GetComponent<Image>();
		// Colour is set to transparent black before activation so the overlay starts invisible and
		// fades in.
		filterImage.color = new Color32 (0, 0, 0, 0);
		filterImage.gameObject.SetActive(true);

        // Fades to black over 1s, shows the fight overlay while the screen is fully covered, then
        // fades back out over 1s, so the swap is never seen.
        Sequence seq = DOTween.Sequence();
        seq .Append(filterImage.DOFade(1, 1f))
            .AppendCallback(() => {
		        orochiEvent.SetActive (true);
            })
            .Append(filterImage.DOFade(0, 1f));        

		yield return this.Seq (seq);

		yield return new WaitForSeconds (0.2f);

		yield return Msg("ぐぐぐ･･･勇者め、よくぞこの私の正体を見破ったな、", orochiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg("だがこうなればもはや関係ない！！この村もすべて滅ぼしてくれるわ！！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg("そうはいかないな！！", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);

		yield return new WaitForSeconds (0.4f);

		App.instance.PlaySE (App.instance.kendeKiruSE);
        Image slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim (slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);

		seq = DOTween.Sequence();
		seq.Append (orochi.DOShakePosition (1f, 20f));

		yield return Seq (seq);

		yield return new WaitForSeconds (0.5f);

		yield return Msg("ぐっ！！つ、強い･･･！！", orochiKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("だ、だがいいのか、私を倒してもこの村は作物が育たなくなって･･･", orochiKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("このペンダントのことか？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Msg("ぬわっ！い、いつの間に･･･！かくなる上は･･･！！", orochiKao, NewNovelScreenMgr.FaceType.Right);

		yield return new WaitForSeconds (0.5f);

        // Orochi first sinks 200 units relative to where it stands.
        float orochiSabunY = 200f;
		seq = DOTween.Sequence();
		seq.Append (orochi.DOLocalMoveY(-orochiSabunY, 1f).SetRelative(true));
		// Without ken given to Takeru, Orochi rises the 200 back (net 0) while Kushina rises 200
		// alongside it, leading to the hostage game over; the coroutine stops there and the stage
		// is never cleared.
		if (kenWatashita == false) {
			seq.Append (orochi.DOLocalMoveY(orochiSabunY, 1f).SetRelative(true));
			seq.Join (eventKushina.DOLocalMoveY(orochiSabunY, 1f).SetRelative(true));
			yield return Seq (seq);
			yield return Msg("きゃーーーっ", kushinaKao, NewNovelScreenMgr.FaceType.Left);
			yield return Msg("くははぁあ！この女が人質だぁ！剣を捨てろぉ！", orochiKao, NewNovelScreenMgr.FaceType.Right);
			yield return Msg("くっ", yuushaKao, NewNovelScreenMgr.FaceType.Left);
			yield return Msg("どうせ、このままじゃ村も滅びて、クシナも生け贄に食われるんだし、かまわずやっちゃえばいいのでは？", murabitoKao, NewNovelScreenMgr.FaceType.Right);
			yield return Msg("黙ってろ！！", takeruKao, NewNovelScreenMgr.FaceType.Left);
			yield return Msg("ひぃ･･･すいません。", murabitoKao, NewNovelScreenMgr.FaceType.Right);

			// Plays GameOverHitojichi as the ending narration for the OROCHI_SIHAI end type.
			yield return this.BlackoutGameOver(stageScreenMgr, Ends.EndType.OROCHI_SIHAI, GameOverHitojichi());
			yield break;
		}
		// Success path: only the 200-unit sink plays, leaving Orochi below its start until it is
		// moved back later.
		yield return Seq (seq);

		// The overlay is reused as a white flash: 0.25s wait, sound, fade in over 0.25s, hold
		// 0.1s, fade out over 0.5s.
		filterImage.color = new Color32 (255, 255, 255, 0);
		filterImage.gameObject.SetActive(true);
		filterImage.color = new Color32 (255, 255, 255, 0);
		seq = DOTween.Sequence();
		seq
			.AppendInterval (0.25f)
            .AppendCallback(() => {
			    App.instance.PlaySE (App.instance.takeruKakuseiSE);
            })
			.Append (filterImage.DOFade (1f, 0.25f))
			.AppendInterval (0.1f)
			.Append (filterImage.DOFade (0, 0.5f));
		yield return Seq (seq);

		yield return Msg("姉ちゃんに手を出すな！！", takeruKao, NewNovelScreenMgr.FaceType.Left);

		seq = DOTween.Sequence();
		// Takeru slides to local x 0 with an exponential ease-in, so the motion accelerates into
		// the strike.
		seq.Append (eventTakeru.DOLocalMoveX (0f, 0.75f).SetEase (Ease.InExpo));
		yield return Seq (seq);

		App.instance.PlaySE (App.instance.kendeKiruSE);
        slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim (slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);
		seq = DOTween.Sequence();
		seq.Append (orochi.DOShakePosition (1f, 20f));
		yield return Seq (seq);

		yield return Msg("クシナに伸びたオロチの触手をタケルの光り輝く剣がはじいた！！");

		seq = DOTween.Sequence();
		// Moves Orochi back to the Y value cached in OnEnable, which is never null by this point
		// because OnEnable runs first.
		seq.Append(orochi.DOLocalMoveY(originalOrochiY.Value, 1f));
		yield return Seq (seq);

		yield return Msg("こ、このガキがぁ･･･！", orochiKao, NewNovelScreenMgr.FaceType.Right);
		yield return new WaitForSeconds (0.5f);
		yield return Msg("ここまでだ･･･！！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return new WaitForSeconds (0.3f);

		App.instance.PlaySE (App.instance.kendeKiruSE);
        slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim (slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);
		seq = DOTween.Sequence();
		// The final hit shakes harder, strength 30 against 20 for the earlier hits.
		seq.Append (orochi.DOShakePosition (1f, 30f));
		yield return Seq (seq);

		yield return new WaitForSeconds (0.5f);

		yield return Msg("ぐわぁああああ！！！！こ、これが人の愛のなせる技か･･･", orochiKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("思えば･･･この私を愛してくれる者など･･･いなかったな･･･", orochiKao, NewNovelScreenMgr.FaceType.Right);

		seq = DOTween.Sequence();
		// Fades Orochi out over one second; OnEnable restores the alpha for the next run.
		seq.Append (orochi.GetComponent<Image> ().DOFade(0f, 1));
		yield return Seq (seq);

        App.instance.StopBGM();

        App.instance.PlaySE(App.instance.taositaSE);
        yield return this.Msg("オロチを倒した！");
        yield return new WaitForSeconds(0.6f);
        App.instance.PlayBGM(App.instance.kaiketuBGM);

		yield return new WaitForSeconds (0.5f);

        seq = DOTween.Sequence().JumpTwice(this.eventKushina);
        yield return Seq(seq);

		yield return Msg ("ありがとうございました勇者様！！", kushinaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("いえ、もしもタケルがオロチを止めてくれなかったら今頃は･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Msg ("その通り、わかってるな勇者。俺のおかげだぜ姉ちゃん！", takeruKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("タケル･･･あなたはほんとに、馬鹿なんだから･･･ふふっ。", kushinaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("まぁ、でも勇者の兄ちゃんもよく頑張ったよな。", takeruKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("なんかお礼に･･･そうだ。この剣やるよ。", takeruKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("自分がどうなっても姉ちゃんを守らなきゃって思ったとき、急に輝いたんだ。", takeruKao, NewNovelScreenMgr.FaceType.Right);

		// Reached only on the path where ken was given to Takeru.
		stageScreenMgr.StageClear ();
	}

	/// <summary>
	/// Narration passed to BlackoutGameOver rather than run directly.
	/// </summary>
	IEnumerator GameOverHitojichi () {
		yield return Msg("クシナを人質にとられた勇者はなすすべなく負けてしまった･･･");
		yield return Msg("そして再びオロチによる村の支配がはじまった。");
		yield return Msg("オロチは正体がばれたことで今までよりも遠慮なく、横暴に振る舞うようになり、村人達は奴隷のように扱われた。");
		yield return Msg("そしてタケルも夜な夜なオロチの手で･･･");
	}

	public void OnClickKen() {
		this.Novel (this.ClickKen ());
	}
	IEnumerator ClickKen() {
		// The pickup is hidden first, so it cannot be clicked again while the item is granted.
		this.ken.SetActive(false);
		yield return this.GetItem (kenDef);
	}

	public void OnClickTakeru () {
        Novel(ClickTakeru());
    }
	IEnumerator ClickTakeru() {
		yield return Msg("姉ちゃん･･･！！絶対に生け贄になんてさせないからな！！", takeruKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("あんた勇者なのか！？勇者だったらオロチを倒してくれよ！！", takeruKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return Options (new string[] {"はい", "いいえ"});
		HideMsgPanel ();
		// Index 0 is the first option and leads to the METUBOU game over; the other option just
		// ends the scene.
		if (selectedOptionIndex == 0) {
			yield return this.BlackoutGameOver (stageScreenMgr, Ends.EndType.METUBOU, GameOverTakeruYes());
			yield break;
		}
	}

	IEnumerator GameOverTakeruYes () {
		yield return Msg("タケルの願いを聞き、生け贄を食べに現れたヤマタノオロチを見事撃退した、勇者だったが、");
		yield return Msg("その結果、村ではまったく作物が育たなくなり、クシナは村人達に責任をとらされ、奴隷として貴族の館に売られていった。");
		yield return Msg("姉が連れて行かれるのに抵抗したタケルも･･･。");
		yield return Msg("だが、それもその場しのぎで、結局は村は滅び、");
		yield return Msg("村人達は最後に勇者への恨み言ばかりつぶやいていたという。");
	}

	public void OnDropTakeru () {
        Novel(DropTakeru());
    }
	IEnumerator DropTakeru() {
		// Ken can be handed over only once per run.
		if (this.kenWatashita) {
			yield break;
		}
        bool use = this.stageScreenMgr.UseItem(this.kenDef.itemName);
        if (use == false) {
			yield break;
		}

		yield return Msg("な、なんだよこれ？", takeruKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("姉を守りたいならお前も戦え、人任せはよくないぞ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Msg("勇者のくせに･･･子供に戦わせるのかよ。", takeruKao, NewNovelScreenMgr.FaceType.Right);

		// Set only after the item is used and the dialogue has finished, so the fight takes the
		// success branch only after a completed hand-over.
		this.kenWatashita = true;
	}

	public void OnClickKushina() {
		this.Novel (this.ClickKushina ());
	}
	IEnumerator ClickKushina() {
		yield return Msg ("怖いけど、村のみんなのためなら･･･", kushinaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("でも、唯一の心残りはたった一人の兄弟のタケルだけを残していかなきゃいけないことです･･･", kushinaKao, NewNovelScreenMgr.FaceType.Right);
	}

	public void OnClickNondakure() {
		this.Novel (this.ClickNondakure ());
	}
	IEnumerator ClickNondakure() {
		// Once the mirror has been granted, later clicks play the alternate lines and grant
		// nothing more.
		if (this.kagamiOmoidashita) {
			yield return Msg ("なに？返さない気か？くぅ･･･たのむ返してくれ･･･", nondakureKao, NewNovelScreenMgr.FaceType.Right);
			yield return Msg ("そ、そうだ良い情報をやろう。なんでもこの村のどこかに、大地の栄養を吸収するペンダントがあるらしいぞ、", nondakureKao, NewNovelScreenMgr.FaceType.Right);
			yield return Msg ("そいつを壊せばこの村もまた栄えるかもしれんな。", nondakureKao, NewNovelScreenMgr.FaceType.Right);
			yield break;
		}
		yield return Msg("あぁあ！！いた！やっと見つけたぞ！", nondakureKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("おぬしにこの間渡した鏡返せ！！！めっちゃ貴重なものだったらしいぞ！！", nondakureKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg("この世界の秘宝リストにのってたんじゃ！！人間に化けたモンスターの姿を見抜くことが出来るってな！", nondakureKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("勇者は真実の鏡を持っていることを思い出した！！", nondakureKao, NewNovelScreenMgr.FaceType.None);
		yield return this.GetItem (sinjitsunoKagamiDef);
		// Set after GetItem completes, so the mirror is granted on the first visit only.
		kagamiOmoidashita = true;
	}

	/// <summary>
	/// Face portraits passed to Msg for each speaker.
	/// </summary>
	public Sprite sontyouKao;
	public Sprite murabitoKao;
	public Sprite kushinaKao;
	public Sprite takeruKao;
	public Sprite nondakureKao;
	public Sprite orochiKao;
	public Sprite yuushaKao;

	/// <summary>
	/// Frame sets played by Anim for the mirror flash and the sword slashes.
	/// </summary>
	public Sprite[] flashes;
	public Sprite[] slashes;

	/// <summary>
	/// The chief's image, which DropSontyou swaps between these two sprites.
	/// </summary>
	public Image sontyou;
	public Sprite sontyouSprite;
	public Sprite orochiSprite;
}
