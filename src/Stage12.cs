/*
 * Runs the final stage as a scripted scene built from `Msg`, `Seq`, `Anim` and `Options`
 * coroutines, which `Novel` starts one after another. `OnEnable` resets every visual piece (the
 * `LastKen` items, `girl`, `maou`, the ending overlay) so the stage can be replayed. `Op` plays
 * the opening and fades in the `LastKen` items. Each drop on `maou` goes through `DropMaou`, which
 * accepts only the next `LastKen` in `stageNumber` order, 1 through 10. The tenth, or the
 * `OnClickShouryaku` skip button, leads into `MaouTaosu`. Its choice menu branches to a game over,
 * the NORMAL END in `MaouTaosu` itself, or the TRUE END in `Sitagau`, and the two ending paths
 * record the result through `App.instance`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Stage12 : Stage
{
	/// <summary>
	/// Face sprites passed to `Msg` to pick the portrait shown with each line; `null` is passed
	/// instead for narration lines.
	/// </summary>
	public Sprite maouKao;
	public Sprite yuushaKao;
	public Sprite girlKao;
	public Sprite himeKao;
	
	/// <summary>
	/// Parent group of all `LastKen` items; its alpha hides them until `Op` fades it to 1.
	/// </summary>
	public CanvasGroup kens;
	
	public RectTransform maou;
	public RectTransform girl;
	/// <summary>
	/// Nullable so `OnEnable` can tell the first enable, when the scene layout position is
	/// recorded, from later ones, when that position is restored after `MaouTaosu` and `Sitagau`
	/// have moved `girl`.
	/// </summary>
	Vector2? girlOriginalPosition;

	/// <summary>
	/// `girlSprite` is the look restored on every enable; `himeSprite` is swapped in midway through
	/// the spin in `MaouTaosu`.
	/// </summary>
	public Sprite girlSprite;
	public Sprite himeSprite;
	
	/// <summary>
	/// Filled once in `Awake`, including inactive children, so items hidden after a drop are still
	/// found and re-enabled on the next `OnEnable`.
	/// </summary>
	LastKen[] lastKens;
	/// <summary>
	/// The `stageNumber` the next accepted drop must carry; it starts at 1, rises by one per
	/// accepted drop up to 9, and a match at 10 triggers `MaouTaosu`.
	/// </summary>
	int nextNeedLastKenStageNumber;

	/// <summary>
	/// Hit effect for the final strike; `lastSlashes` are its frames, played at 0.06 s each, while
	/// `slashes` are the frames of the ordinary strike in `DropMaou`.
	/// </summary>
	public Image lastSlash;
	public GameObject skipBtn;
	public Sprite[] slashes;
	public Sprite[] lastSlashes;

	/// <summary>
	/// Ending overlay whose children `TitleLogo`, `TopBtn`, `EndLabel` and `ShareBtn` are looked up
	/// by name and prepared by both ending paths.
	/// </summary>
	public CanvasGroup ending;
	public CanvasGroup endingIllust;
	/// <summary>
	/// Panel shown after the NORMAL END when the new opening is not unlocked; `OnClickInfoPanel`
	/// closes it.
	/// </summary>
	public GameObject infoPanelRoot;

	/// <summary>
	/// Frames for the revival effect drawn on `fukkatu` whenever `maou` fades back in.
	/// </summary>
	public Sprite[] fukkatuSprites;
	public Image fukkatu;
	public Sprite normalEndImage;
	public Sprite trueEndImage;
	
	void Awake()
	{
		// `true` includes inactive children, so the array holds every `LastKen` even if some start
		// disabled.
		this.lastKens = kens.GetComponentsInChildren<LastKen>(true);
	}
	
	/// <summary>
	/// Undoes every change the scene's coroutines make, so entering the stage again starts from the
	/// same state.
	/// </summary>
	void OnEnable()
	{
		// The skip button is offered only when the debug menu flag is on.
		skipBtn.SetActive(App.instance.showDebugMenu);
		
		ending.gameObject.SetActive(false);
		
		infoPanelRoot.SetActive(false);

		// The items are kept active but invisible until `Op` fades the group in; items hidden by
		// earlier drops come back here.
		kens.alpha = 0;
		foreach (var lastKen in lastKens) {
			lastKen.gameObject.SetActive(true);
		}
		// First enable: remember where `girl` sits; later enables: put her back there.
		if (this.girlOriginalPosition == null) {
			this.girlOriginalPosition = this.girl.anchoredPosition;
		} else {
			this.girl.anchoredPosition = this.girlOriginalPosition.Value;
		}
		
		// `maou` is faded to 0 in `MaouTaosu`, so its alpha must be restored before replay.
		maou.GetComponent<Image>().SetAlpha(1f);
		
		// Undoes the sprite swap from `MaouTaosu`; `SetNativeSize` is redone because the two
		// sprites can differ in size.
		girl.GetComponent<Image>().sprite = this.girlSprite;
		girl.GetComponent<Image>().SetNativeSize();

		// Resets the scale changed in `Op`, `MaouTaosu` and `Sitagau`; 0.8 is the resting scale of
		// `girlSprite`.
		girl.localScale = new Vector3(0.8f, 0.8f, 1f);
		
		// The first accepted drop must be the item whose `stageNumber` is 1.
		this.nextNeedLastKenStageNumber = 1;
	}
	
	/// <summary>
	/// Entry point of the stage; the opening runs as a `Novel` coroutine.
	/// </summary>
	public override void OnStart()
	{	
		Novel(Op ());
	}

	/// <summary>
	/// Opening dialogue; `girl` grows slightly while she speaks and shrinks back afterwards.
	/// </summary>
	IEnumerator Op()
	{
		yield return Msg ("勇者よ･･･我が試練を乗り越え、ついにここまでたどり着いたのだな･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("あとは儂を倒せば終わりというわけだ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("その通りだな！さぁ、お前を倒して俺は姫様と結婚する！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return new WaitForSeconds (0.4f);
		yield return Msg ("まぁ、落ち着け。", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("勇者よ、お前さえ良ければこの国をやろう、それで手を打たぬか。", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return Msg ("なにぃ！？世界の半分とかじゃないのか！？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Msg ("私の領土はこの魔国アルカディアのみだ、足りぬか。", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return new WaitForSeconds (0.3f);
		yield return Msg ("うーん･･･可愛い女の子けっこういるんだよなぁ･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Seq(DOTween.Sequence().Append (girl.DOScale (new Vector3(0.85f, 0.85f, 1f), 0.2f)));
		yield return Msg ("勇者が魔王と取引などする訳がないだろう！！なぁ、勇者！！", girlKao, NewNovelScreenMgr.FaceType.Left);
		yield return Msg ("そ、そうだぞぉ", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return Seq(DOTween.Sequence().Append (girl.DOScale (new Vector3(0.8f, 0.8f, 0.8f), 0.4f)));
		yield return new WaitForSeconds (0.4f);
		yield return Msg ("ならば仕方ない･･･この私の屍を越えていくが良い！！", maouKao, NewNovelScreenMgr.FaceType.Right);
		yield return new WaitForSeconds (0.3f);
		App.instance.PlaySE (App.instance.maouKoeSE);
		// Not yielded, so the one-second fade-in of the items runs while the following narration
		// is shown.
		DOTween.Sequence().Append(this.kens.DOFade(1f, 1f)).Play();
		yield return Msg ("勇者と魔王の戦いが始まった！", null);
		yield return Msg ("これまで手に入れた聖剣を使うときがついに来ました！！魔王へ手に入れた順番通りスワイプしてください。", null);
	}

	/// <summary>
	/// Called from outside this class when something is dropped on `maou`; the work is done in
	/// `DropMaou`.
	/// </summary>
	public void OnDropMaou()
	{	
		Novel (DropMaou ());
	}

	/// <summary>
	/// Accepts a drop only if it is the next item in order, then plays one strike on `maou` or, on
	/// the tenth item, the finale.
	/// </summary>
	IEnumerator DropMaou()
	{		
		// The dropped item is found by its `isDragging` flag, since nothing is passed in with the
		// drop.
		LastKen lastKen = GetCrntDraggingLastKen ();
		if (lastKen == null) {
			yield break;
		}
		// An item out of order is ignored: it stays active and the counter is unchanged, so the
		// player can drop the correct one next. Example: with the counter at 3, dropping the item
		// with `stageNumber` 5 does nothing.
		if (this.nextNeedLastKenStageNumber != lastKen.stageNumber) {
			yield break;
		}
		
		// Ends the drag through `Draggable` before hiding the item, so the drag state is not left
		// half-finished.
		lastKen.GetComponent<Draggable>().OnEndDrag(null);
		lastKen.gameObject.SetActive(false);
		
		// The tenth item leads straight into the finale, which runs inside this coroutine so
		// `Novel` waits for all of it.
		if (this.nextNeedLastKenStageNumber == 10) {
			yield return StartCoroutine (this.MaouTaosu ());
			yield break;
		}

		string yuushaMsg = null;
		string maouMsg = null;
		
		// Cases 1–9 choose the pair of lines for the item just accepted; since the counter only
		// reaches these values through accepted drops, `default` is reached only if the counter
		// moves outside 1–10.
		switch(this.nextNeedLastKenStageNumber) {
		case 1:
			yuushaMsg = "これはむかつく武器屋の店主から手に入れた剣！！";
			maouMsg = "ぐおぉお･･･罪なきスライムから喝上げしたコインで買ったやつだなぁ･･･被害届きてるぞぉ･･･";
			break;
		case 2:
			yuushaMsg = "これは女騎士が拾った剣！！";
			maouMsg = "拾ったか･･･よくいったものだ･･･";
			break;
		case 3:
			yuushaMsg = "これは女騎士を救ったときにもらった剣！！";
			maouMsg = "ぐおぉお･･･！！その女がなぜそんなに聖剣をもっているのだぁ！！";
			break;
		case 4:
			yuushaMsg = "これは武器屋の娘と防具屋の娘のリア充カップルがくれた剣！！";
			maouMsg = "ぐぉおお･･･！！リア充恐るべし･･･";
			break;
		case 5:
			yuushaMsg = "これは変態エルフからもらった剣！";
			maouMsg = "あいつはまじでやばい";
			break;
		case 6:
			yuushaMsg = "これは宿屋で魔族少女と一晩泊まったら誰かがくれた剣！！";
			maouMsg = "･･･";
			break;
		case 7:
			yuushaMsg = "これはラミアを人間に変えてやったお礼の剣！！";
			maouMsg = "魔族にも情をかけたか･･･やさしき勇者に育ったな･･･";
			break;
		case 8:
			yuushaMsg = "これは湖の精霊からもらった剣！！";
			maouMsg = "あいつめちゃくちゃ焦っててこの城にも何回か男紹介しろってきてて怖い。";
			break;
		case 9:
			yuushaMsg = "これはオロチを倒したときにタケルってガキからもらった剣！";
			maouMsg = "オロチよ･･･貴様は愛が見つけられなかったのだな･･･";
			break;
		default:
			throw new System.Exception();
		}

		yield return Msg (yuushaMsg, yuushaKao, NewNovelScreenMgr.FaceType.Left);
		// The shake strength grows with each item: counter times 10, so item 1 shakes by 10 and
		// item 9 by 90. The 0.25 s delay lets the slash start first, and the sequence is not
		// yielded so it runs alongside the slash.
		DOTween.Sequence().AppendInterval (0.25f).Append (maou.DOShakePosition(1f, this.nextNeedLastKenStageNumber * 10)).Play();
		App.instance.PlaySE (App.instance.lastKenSE);
		// The strike effect is a child named `Slash` under `maou`, enabled only while its frames
		// play at 0.03 s each.
		Image slash = maou.transform.Find ("Slash").GetComponent<Image> ();
		slash.gameObject.SetActive(true);
		yield return Anim (slash, slashes, 0.03f);
		slash.gameObject.SetActive(false);
		yield return Msg (maouMsg, maouKao, NewNovelScreenMgr.FaceType.Right);
		// The counter is raised only after `maou`'s reply, once the whole strike for this item has
		// played.
		this.nextNeedLastKenStageNumber++;
	}

	/// <summary>
	/// Skip button handler: hides every remaining item so none can be dropped, then jumps straight
	/// to the finale.
	/// </summary>
	public void OnClickShouryaku()
	{
		foreach (var lastKen in this.lastKens) {
			lastKen.gameObject.SetActive(false);
		}
		Novel (this.MaouTaosu ());
	}


	/// <summary>
	/// Finale: the last strike, the reveal, then a choice whose answers lead to a game over, the
	/// NORMAL END here, or the TRUE END in `Sitagau`.
	/// </summary>
	IEnumerator MaouTaosu()
	{
		// Hides the skip button so the finale cannot be started a second time while it runs.
		skipBtn.SetActive(false);
		
		yield return Msg ("そしてこれが、おまえの城で老人をだまして手に入れた剣だぁああ！！！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return new WaitForSeconds (0.3f);
		DOTween.Sequence().AppendInterval (0.2f).Append (maou.DOShakePosition(2f, 100f)).Play();
		App.instance.PlaySE (App.instance.lastKen2SE);
		lastSlash.gameObject.SetActive(true);
		yield return Anim (lastSlash, lastSlashes, 0.06f);
		lastSlash.gameObject.SetActive(false);
		yield return new WaitForSeconds (2f);
		yield return Msg ("ぐおぉおおお！！！！愛しているぞぉ！！我が息子よぉ！！！", maouKao, NewNovelScreenMgr.FaceType.Right);
		// `maou` fades out fully here; `OnEnable` sets its alpha back to 1.
		yield return Seq(DOTween.Sequence().Append(maou.GetComponent<Image>().DOFade (0f, 2f)));
		yield return new WaitForSeconds (0.25f);
		yield return Msg ("魔王を倒した", null);
		yield return new WaitForSeconds (0.7f);
		
		App.instance.PlaySE (App.instance.chantSE);
		// Uses the shared screen filter from `stageScreenMgr`, first set to transparent white,
		// then faded in over 2 s and out again around the two narration lines, and finally
		// disabled.
		Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
		filterImage.gameObject.SetActive(true);
		filterImage.color = new Color32(255, 255, 255, 0);
		
		var seq = DOTween.Sequence();
		seq.Append(filterImage.DOFade(1f, 2f));
		seq.AppendInterval(0.5f);
		yield return Seq (seq);
		
		
		yield return Msg ("そして勇者は失われた記憶を取り戻した。", null);
		
		yield return Msg ("それは勇者が元は魔族であり、今倒した魔王の息子だという記憶だった。", null);
		
		
		seq = DOTween.Sequence();
		seq.Append(filterImage.DOFade(0f, 2f));
		yield return Seq (seq);
		filterImage.gameObject.SetActive(false);

		
		yield return Msg ("え･･･？なんだこの記憶は･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("勇者よ、ご苦労だったな。これでお前は用済みだ。", girlKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("あ？お、女騎士それはどういうことだよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);

		yield return Msg ("もうすでに記憶は取り戻しただろう。お前はこの魔王の息子カイン。", girlKao, NewNovelScreenMgr.FaceType.Right);

		yield return Msg ("幼き頃、この魔王の城から我々帝国が誘拐して記憶をいじくり、", girlKao, NewNovelScreenMgr.FaceType.Right);

		yield return Msg ("この魔王を倒すために育てられたのだ。そして私はその監視役として国王に選ばれた･･･", girlKao, NewNovelScreenMgr.FaceType.Right);
		
		
		// Moves `girl` to the center of her parent before she changes.
		yield return Seq(DOTween.Sequence().Append(girl.DOLocalMove (new Vector3 (0, 0, 0), 1f)));

		yield return new WaitForSeconds (0.1f);
		
		App.instance.PlaySE (App.instance.kigaeSE);
		
		// Turning 90° around Y leaves the image edge-on, which hides the sprite swap done in the
		// callback; turning on to 360° brings her back face-on. The scale 0.52 suits `himeSprite`
		// after `SetNativeSize`.
		yield return Seq(DOTween.Sequence().Append(girl.DORotate(Vector3.up * 90f, 0.2f, RotateMode.Fast)).AppendCallback(() => {				
				girl.GetComponent<Image>().sprite = this.himeSprite;
				girl.GetComponent<Image>().SetNativeSize();
				girl.localScale = new Vector3(0.52f,0.52f,1f);
		}).Append(girl.DORotate(Vector3.up * 360f, 0.2f, RotateMode.Fast)));
		
		yield return new WaitForSeconds (0.2f);

		yield return Msg ("ひ、姫！？", yuushaKao, NewNovelScreenMgr.FaceType.Left);

		yield return new WaitForSeconds (0.1f);

		yield return Msg ("勇者よ、お前はなんとまぬけな男だ･･･", himeKao, NewNovelScreenMgr.FaceType.Right);

		yield return Msg ("何も知らずに実の父親に手をかけるとはな･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		yield return new WaitForSeconds (0.1f);

		yield return Msg ("待てよ･･･おかしいだろ、なんでこんな事･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("そもそもなんで魔王は俺が自分の息子だって伝えなかったんだよ･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return new WaitForSeconds (0.1f);

		yield return Msg ("それは貴様にかけられた呪いによるものだ。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("もしも貴様が魔王を殺す前に自分の正体に気づけば、死に至る呪いをこの私がかけたのだ･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("それがあったからこそ、そこの魔王もあえて貴様に倒されたのだろう･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		yield return new WaitForSeconds (0.2f);

		yield return Msg ("くっくっく、父の愛とはすごいな。己の命を捨ててでも貴様に生きていてほしかったとは。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("それさえなければ、魔王は帝国最強の魔法使いであるこのわたしでもかなわぬほどの実力者、", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("とても貴様ごときでは倒すことができるものではなかったはず。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("なんだとぉ･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("だが、案ずるな勇者よ、私がその気になればおぬし程度倒すのはたやすいが･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("貴様とその魔剣には利用価値がある。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("なぜなら魔王の強大な力の一部が宿ったその剣があれば、", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("わたしがこの魔国アルカディアと帝国を支配するための重要な戦力となる。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("ここでわたしに忠誠を誓うなら、夫兼用心棒として生かしておいてやろう。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("悪い話ではなかろう･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("おぬしは子供の頃からわたしに憧れをいだき、命をかけて魔王を倒すために旅立ったのだから･･･", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		// Unlike every other call in this class, this `Msg` gets a fourth argument, `false`; the
		// choice menu follows at once.
		yield return Msg ("さぁ、うんというがいい、ゆうのじゃ！！勇者よ！！", himeKao, NewNovelScreenMgr.FaceType.Right, false);
		
		// Option indices: 0 fights, 1 runs away, and 2, present only when the `AllEnd` key is 1,
		// leads to `Sitagau`. In this class that key is set to 1 only after the NORMAL END, so
		// index 2 can never be picked on a first finish.
		List<string> options = new List<string> ();
		options.AddRange(new string[]{"姫と戦う", "逃げる"});
		if (PlayerPrefs.GetInt ("AllEnd", -1) == 1) {
			options.Add ("姫に従う");
		}
		yield return Options(options.ToArray());
		HideMsgPanel ();
		
		// Index 2 only exists when the third option was added, so this branch is reached only in
		// that case.
		if (this.selectedOptionIndex == 2) {
			yield return Sitagau ();
			yield break;
		}
		
		// Running away hands the three narration lines of `GameOverNigeru` to `BlackoutGameOver`
		// together with the `HIKIKOMORI` end type.
		if (this.selectedOptionIndex == 1) {
			yield return BlackoutGameOver (stageScreenMgr, Ends.EndType.HIKIKOMORI, this.GameOverNigeru());
			yield break;
		}

		// Index 0 falls through to here: the fight that leads to the NORMAL END.
		yield return Msg ("たとえ姫様とはいえ、従うわけにはいかない･･･真実を知ったからには！！！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("残念だ勇者よ･･･お前をこの私が自ら手をかけなければならないとは。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		DOTween.Sequence().Append (GetComponent<RectTransform>().DOShakePosition(1f, 30f)).Play();
		
		yield return Msg ("うおぉお！！くらえぇ！！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return new WaitForSeconds (0.2f);
		
		App.instance.PlaySE (App.instance.manukeSE);
		
		yield return Msg ("あ、まだ魔法の準備が", himeKao, NewNovelScreenMgr.FaceType.Right);

		yield return new WaitForSeconds (0.3f);
		DOTween.Sequence().AppendInterval (0.2f).Append (maou.DOShakePosition(2f, 100f)).Play();
		App.instance.PlaySE (App.instance.lastKen2SE);
		lastSlash.gameObject.SetActive(true);
		yield return Anim (lastSlash, lastSlashes, 0.06f);
		lastSlash.gameObject.SetActive(false);
		yield return new WaitForSeconds (0.5f);
		yield return Msg ("くっ！　覚えてろ勇者よ･･･おまえがうんというまで何度でもきてやるからな！", himeKao, NewNovelScreenMgr.FaceType.Right);
		// Moves `girl` off to the left to local X -624; `OnEnable` restores her position.
		yield return Seq(DOTween.Sequence().Append(girl.DOLocalMoveX (-624, 1f)));
		yield return new WaitForSeconds (0.1f);
		yield return Msg ("姫が逃げていった", null);

		yield return new WaitForSeconds (0.5f);
	
		// Not yielded, so `maou` fades back in over 2 s while the revival frames play.
		DOTween.Sequence().Append(this.maou.GetComponent<Image>().DOFade (1f, 2f)).Play();
		App.instance.PlaySE (App.instance.kaifukuSE);
		this.fukkatu.gameObject.SetActive(true);
		yield return Anim(this.fukkatu, this.fukkatuSprites, 0.06f);
		this.fukkatu.gameObject.SetActive(false);

		yield return new WaitForSeconds (0.3f);
		
		
		yield return Msg ("･･･勇者、よくやった。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("魔王！？なんで生き返ってるんだ？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("それはわしにもわからん･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("オマエが記憶を取り戻していると言うことは確かに死んだはずなのだが･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("儂を生き返らせられるとしたらよほど高位の魔法使いか･･･", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Msg ("だが、こうしてまたオマエの顔を見ることができて嬉しいぞ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Msg ("魔王、いや親父･･･これから俺はどうすればいいんだ･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("そんなの決まっているだろう。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("オマエは儂の息子･･･この魔国をおさめる王となるのだ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("仕事はたくさんあるぞ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("特に最近はその姫の帝国の兵士達が魔国に侵攻をするための準備をちゃくちゃくと進めておる。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("その影響で親を亡くした魔族の子が孤児となっているのをおまえも目にしただろう。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("そんな･･･帝国がそんなことを？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("だが、安心しろ。儂がおれば、人間どもに侵略などさせぬわ！", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("なにより、勇者のおまえが力を貸してくれれば百人力よ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("俺で良ければ力を貸すよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Seq(DOTween.Sequence().JumpTwice(maou));
		yield return Msg ("さぁ、今日はおまえが帰ってきた祝いの宴をひらくぞ！", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.5f);
		
		// From here the NORMAL END overlay is prepared hidden and then revealed.
		stageScreenMgr.hideInNovel.SetActive(false);
		
		ending.gameObject.SetActive(true);
		
		ending.alpha = 0f;
		endingIllust.alpha = 0f;
		
		Text titleLogo = ending.transform.Find ("TitleLogo").GetComponent<Text>();
		titleLogo.SetAlpha(0f);
		
		RectTransform topBtn = ending.transform.Find ("TopBtn").GetComponent<RectTransform>();
		// Puts `TopBtn` at anchored X 540 so that it can later slide in to local X 0; its Y is
		// kept.
		topBtn.anchoredPosition = new Vector2(540f, topBtn.anchoredPosition.y);
		
		Text endLabel = ending.transform.Find ("EndLabel").GetComponent<Text>();
		endLabel.text = "NORMAL END";
		endLabel.color = new Color32(0, 255, 255, 255);
		endLabel.SetAlpha(0f);

		RectTransform shareBtn = ending.transform.Find ("ShareBtn").GetComponent<RectTransform>();
		// Puts `ShareBtn` at anchored X 70 so the relative move below ends 140 units left of that
		// spot.
		shareBtn.anchoredPosition = new Vector2(70f, shareBtn.anchoredPosition.y);
		
		
		endingIllust.GetComponent<Image>().sprite = this.normalEndImage;
		endingIllust.GetComponent<Image>().SetNativeSize();
		
		// The overlay fades in over 4 s before the closing narration; its other parts stay at
		// alpha 0 until the sequence that follows.
		yield return Seq(DOTween.Sequence().Append(ending.DOFade (1f, 4f)));
		
		yield return Msg ("その後、帝国へ逃げたはずの姫の姿を見た者はいなかった。", null);
		
		yield return Msg ("勇者は魔国アルカディアの国王となって、帝国と戦ったと伝えられている。", null);
		
		yield return Msg ("その結果がどうなったのかはまたいつか語ることになるだろう。", null);
		
		// Reveals the logo, picture and label one after another, then slides both buttons in
		// together, since `Join` runs the share-button move alongside the top-button move.
		yield return Seq(DOTween.Sequence()
			.Append (titleLogo.DOFade (1f, 2f))
			.Append (endingIllust.DOFade (1f, 2f))
			.AppendInterval (0.5f)
			.Append (endLabel.DOFade (1f, 2f))
			.AppendInterval (0.5f)
			.Append (topBtn.DOLocalMoveX (0f, 1f).SetEase(Ease.OutBack))
			.Join (shareBtn.DOLocalMoveX (-140f, 1f).SetRelative(true))
		);

		// Saves 12 as the cleared stage only if the recorded value is lower, so a higher stored
		// value is left alone.
		if (App.clearedStageNumber < 12) {
			App.instance.SaveClearedStage (12);
		}
		
		App.instance.SaveEnd (Ends.EndType.NORMAL);
		
		// Runs only the first time this path is finished, when the `AllEnd` key is still unset or
		// not 1.
		if (PlayerPrefs.GetInt ("AllEnd", -1) != 1) {
			// If `AllowNewOp` agrees, the new-opening panel is shown, the novel screen is hidden,
			// and the `AllEnd` key is set and saved, which also unlocks the third option on later
			// runs.
			if (App.instance.ends.AllowNewOp ()) {
				stageScreenMgr.newOpPanelRoot.SetActive(true);
				NewNovelScreenMgr.instance.gameObject.SetActive(false);
				PlayerPrefs.SetInt ("AllEnd", 1);
				PlayerPrefs.Save ();
				
				App.instance.PlaySE (App.instance.itemGetSE);
				
				// Holds the coroutine until `stageScreenMgr` reports a click on the new-opening
				// panel, then shows the novel screen again.
				yield return new WaitUntil (() => {
					return stageScreenMgr.clickNewOpPanel;
				});
				NewNovelScreenMgr.instance.gameObject.SetActive(true);
			} else {
				App.instance.PlaySE (App.instance.itemGetSE);
				infoPanelRoot.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Closes the info panel opened at the end of the NORMAL END path.
	/// </summary>
	public void
	OnClickInfoPanel()
	{
		App.instance.PlaySE (App.instance.posiBtnSE);
		infoPanelRoot.SetActive(false);
	}

	/// <summary>
	/// TRUE END path, reachable only through the third option.
	/// </summary>
	IEnumerator Sitagau()
	{
		yield return Msg ("わかったよ･･･姫様。従うよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("残念だ勇者よ･･･お前をこの私が自ら手をかけなければならないとは。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.7f);
		
		App.instance.PlaySE (App.instance.manukeSE);
		
		yield return Msg ("え？従うのか？", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.5f);
		
		yield return Msg ("うん、従う。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return new WaitForSeconds (0.1f);
		
		yield return Seq(DOTween.Sequence().JumpTwice(girl));
		
		yield return Msg ("そうか、嬉しいぞ！！勇者よ！！おまえがいれば百人力じゃ！", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.3f);
		
		// This move and the one below pair up: scale 0.52 to 0.62 and 55 units down, then back to
		// 0.52 and 55 up, leaving `girl` where she started.
		yield return Seq(DOTween.Sequence().Append (girl.DOScale (new Vector3(0.62f, 0.62f, 1f), 1f)).Join(girl.DOLocalMoveY (-55, 1f).SetRelative(true)));
		
		yield return Msg ("姫が勇者に抱きついてきた", null);
		
		yield return new WaitForSeconds (0.4f);
		yield return Msg ("うーん･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Seq(DOTween.Sequence().Append (girl.DOScale (new Vector3(0.52f, 0.52f, 1f), 1f)).Join(girl.DOLocalMoveY (55, 1f).SetRelative(true)));
		
		yield return Msg ("どうした複雑な顔をして。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Msg ("だって魔王、いや俺の親父が･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("魔王がいないといやか･･･？", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("そりゃそうだよ、たった一人の父親なんだから。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("優しいのぅ勇者は。仕方あるまい、魔王を生き返らせてやろう。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		// Moves `girl` to local X 245 before the revival.
		yield return Seq(DOTween.Sequence().Append(girl.DOLocalMoveX (245, 1f)));
		
		DOTween.Sequence().Append(this.maou.GetComponent<Image>().DOFade (1f, 2f)).Play();
		
		App.instance.PlaySE (App.instance.kaifukuSE);
		
		this.fukkatu.gameObject.SetActive(true);
		yield return Anim(this.fukkatu, this.fukkatuSprites, 0.06f);
		this.fukkatu.gameObject.SetActive(false);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Msg ("姫が魔王を復活させた", null);
		
		yield return Seq(DOTween.Sequence().JumpTwice(maou));
		
		yield return Msg ("うぉーー！！よく寝たー。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("いや、死んでたぞ。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("そうなの？まぁ生き返ったからセーフだな。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("しかしすごいなまさかこの私を生き返らせることができるレベルのリザレクションを使えるとは。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("ふんっ、魔王に褒められてもちっとも嬉しくないわ。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.2f);
		
		yield return Msg ("しかし、我が息子よ、ずいぶんと良い性格の女に惚れたものだな。これから大変だぞ。", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("へ？どういうこと？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("当然、このわたしとお前が結婚してこれからはこの魔国を納めるということにきまっておるだろう。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		DOTween.Sequence().Append (GetComponent<RectTransform>().DOShakePosition(1f, 30f)).Play();
		
		yield return Msg ("いやいや、それはちょっとおかしくない？姫、人間だし･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("ふんっ、人間も魔族もそれほど変わらぬわ、帝国は魔族を悪ということにしたいようだがな。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("だが、この私と勇者と魔王が協力すれば、帝国を倒し、この世に平和を取り戻すことが出来るだろう！", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("そのためにわざわざ勇者を成長させるために、魔王と手を組み、聖剣集めの旅をおぬしにさせたのだからな！", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("え！？じゃあ魔王と姫はぐるだったのか！？", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("そうじゃ、だから魔王が死んだあと、復活させるつもりだったのじゃぞ。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.3f);
		
		yield return Msg ("･･･そうだったのか。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("どうした冷や汗を流して？", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return Msg ("な、なんかとんでもないことをしてしまったよう･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		
		yield return Msg ("いいではないか、今おぬしとわたしが一緒にいて･･･そこに愛があるのだから。", himeKao, NewNovelScreenMgr.FaceType.Right);
		
		yield return new WaitForSeconds (0.5f);
		yield return Msg ("姫･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left);
		yield return new WaitForSeconds (0.5f);
		
		yield return Seq(DOTween.Sequence().JumpTwice(maou));
		yield return Msg ("さぁ、今日は息子が嫁を連れて戻った祝いだ！！盛大な宴を開くぞ！！", maouKao, NewNovelScreenMgr.FaceType.Right);
		
		// The TRUE END overlay is prepared the same way as the NORMAL END one, with a different
		// label, color and picture.
		stageScreenMgr.hideInNovel.SetActive(false);
		
		ending.gameObject.SetActive(true);
		
		ending.alpha = 0f;
		endingIllust.alpha = 0f;
		
		Text titleLogo = ending.transform.Find ("TitleLogo").GetComponent<Text>();
		titleLogo.SetAlpha(0f);
		
		RectTransform topBtn = ending.transform.Find ("TopBtn").GetComponent<RectTransform>();
		topBtn.anchoredPosition = new Vector2(540f, topBtn.anchoredPosition.y);
		
		Text endLabel = ending.transform.Find ("EndLabel").GetComponent<Text>();
		endLabel.text = "TRUE END";
		endLabel.color = new Color32(241, 255, 0, 255);
		endLabel.SetAlpha(0f);
		
		RectTransform shareBtn = ending.transform.Find ("ShareBtn").GetComponent<RectTransform>();
		shareBtn.anchoredPosition = new Vector2(70f, shareBtn.anchoredPosition.y);
		
		
		endingIllust.GetComponent<Image>().sprite = this.trueEndImage;
		endingIllust.GetComponent<Image>().SetNativeSize();
		
		// Unlike the NORMAL END, the overlay fade is the first step of one sequence, with no
		// narration between it and the reveals.
		yield return Seq(DOTween.Sequence()
			.Append (ending.DOFade (1f, 4f))
			.Append (titleLogo.DOFade (1f, 2f))
			.Append (endingIllust.DOFade (1f, 2f))
			.AppendInterval (0.5f)
			.Append (endLabel.DOFade (1f, 2f))
			.AppendInterval (0.5f)
			.Append (topBtn.DOLocalMoveX (0f, 1f).SetEase(Ease.OutBack))
			.Join (shareBtn.DOLocalMoveX (-140f, 1f).SetRelative(true))
		);
		
		// Records the TRUE END; this path makes no cleared-stage or `AllEnd` update.
		App.instance.SaveEnd (Ends.EndType.TRUE);
	}
	
	/// <summary>
	/// Narration for the run-away game over; it is passed to `BlackoutGameOver`, not started with
	/// `Novel`.
	/// </summary>
	IEnumerator GameOverNigeru()
	{
		yield return Msg ("勇者は目の前の現実から逃げた。そして引きこもった。", null);

		yield return new WaitForSeconds (0.5f);
		
		yield return Msg ("姫はその後、魔国を支配して帝国と戦ったそうだが、敗れ世界は変わらず争いが絶えなかったそうだ。", null);
		
		yield return Msg ("優しかった姫の目的が何だったのか･･･勇者にはわからなかった。", null);
	}
	
	/// <summary>
	/// Returns the first item whose `isDragging` flag is set, in the order `Awake` collected them,
	/// or `null` when none is being dragged.
	/// </summary>
	LastKen GetCrntDraggingLastKen()
	{
		foreach (var lastKen in this.lastKens) {
			if (lastKen.isDragging) {
				return lastKen;
			}
		}
		return null;
	}
}
