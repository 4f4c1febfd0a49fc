/*
 * Runs a stage where click handlers play dialogue coroutines through Novel, and two of those
 * dialogues hand out items that together unlock an encounter. OnEnable resets four flags and every
 * object's visibility, alpha and koyakku's scale, so each entry starts from the same state.
 * ClickSword sets tateMoratta and the third option of ClickHelm sets kenMoratta. Each then calls
 * KenAndTateCheck, which reveals seiken, koyakku and the view3 objects once both flags hold and
 * sets koyakkuSyutsugen. OnView for index 2 then starts KoyakkuToujou, whose choices end in
 * GoToEnd or, on the winning path, set koyakkuTaoshita so the fight does not replay.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage4 : Stage
{
	public ItemDef tateDef;

	public ItemDef kenDef;

	public GameObject seiken;

	public Image kishidan;

	public GameObject koyakku;

	public GameObject view3Bukiya;

	public GameObject view3Bouguya;

	public GameObject view3Sword;

	public GameObject view3Helm;

	public GameObject bukiya;

	public GameObject bouguya;

	public GameObject sword;

	public GameObject helm;

	private bool tateMoratta;

	private bool kenMoratta;

	private bool koyakkuSyutsugen;

	private bool koyakkuTaoshita;

	/// <summary>
	/// Nullable so the first OnEnable can capture koyakku's starting X scale. Later enables restore
	/// it, undoing the ScaleXY and punch tweens the fight applies.
	/// </summary>
	private float? originalKoyakkuScale;

	public Sprite yuushaKao;

	public Sprite bukiyaKao;

	public Sprite swordKao;

	public Sprite bouguyaKao;

	public Sprite helmKao;

	public Sprite koyakkuKao;

	public Sprite kishidanKao;

	public Sprite[] slashes;

	/// <summary>
	/// Runs on every enable, so replaying the stage clears both item flags and both koyakku flags.
	/// It also hides the view3 set and shows the four first-view characters again.
	/// </summary>
	private void OnEnable()
	{
		tateMoratta = false;
		kenMoratta = false;
		koyakkuTaoshita = false;
		koyakkuSyutsugen = false;
		kishidan.gameObject.SetActive(false);
		Globals.SetAlpha(kishidan, 0f);
		seiken.SetActive(false);
		koyakku.SetActive(false);
		view3Bukiya.SetActive(false);
		view3Bouguya.SetActive(false);
		view3Sword.SetActive(false);
		view3Helm.SetActive(false);
		bukiya.SetActive(true);
		bouguya.SetActive(true);
		sword.SetActive(true);
		helm.SetActive(true);
		if (!originalKoyakkuScale.HasValue)
		{
			originalKoyakkuScale = koyakku.GetComponent<RectTransform>().localScale.x;
		}
		else
		{
			// Applies the captured X value to both X and Y.
			koyakku.GetComponent<RectTransform>().localScale = new Vector2(originalKoyakkuScale.Value, originalKoyakkuScale.Value);
		}
		// The winning path fades koyakku's image to 0, so it is set back to fully opaque here.
		Globals.SetAlpha(koyakku.GetComponent<Image>(), 1f);
		seiken.SetActive(false);
		// seiken starts transparent because the winning path fades it from 0 to 1 while koyakku
		// fades out.
		Globals.SetAlpha(seiken.GetComponent<Image>(), 0f);
	}

	/// <summary>
	/// Holds no state and can be replayed any number of times. The first two answers play a double
	/// jump on bukiya and a sound before the reply. The third answer gets a reply with no
	/// animation.
	/// </summary>
	private IEnumerator ClickBukiya()
	{
		yield return Msg("そういえば最近息子が盾なんかつくりやがったんだ、あんたどう思う？", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Options("ほめる", "けなす", "黙る");
		// The branches test 0, 1 and 2, one for each option passed above.
		if (selectedOptionIndex == 0)
		{
			yield return Msg("いい盾だ。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Seq(DOTween.Sequence().JumpTwice(bukiya.GetComponent<RectTransform>()));
			App.instance.PlaySE(App.instance.manukeSE);
			yield return Msg("いい盾だと！うちの息子は立派な武器屋になるんだ！盾なんかつくってどうする！", bukiyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
		else if (selectedOptionIndex == 1)
		{
			yield return Msg("ひどいできだ。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Seq(DOTween.Sequence().JumpTwice(bukiya.GetComponent<RectTransform>()));
			App.instance.PlaySE(App.instance.manukeSE);
			yield return Msg("ふざけるな！うちの息子が作った者なんだぞ！最高に決まってるダロ！", bukiyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
		else if (selectedOptionIndex == 2)
		{
			yield return Msg("・・・", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Msg("なんだ無口な人だな、女にもてなさそう。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
	}

	public void OnClickBukiya()
	{
		Novel(ClickBukiya());
	}

	/// <summary>
	/// Does nothing once tateMoratta is set. The item is awaited before the flag is set, so the
	/// check only runs after GetItem finishes.
	/// </summary>
	private IEnumerator ClickSword()
	{
		if (!tateMoratta)
		{
			yield return Msg("防具屋のヘルムちゃんと一緒にあいての親に認めてもらうために一緒に装備を作ってるんだ。", swordKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return Msg("いつか勇者様に使ってもらえるようなものが作りたいな、よかったら盾をもらってください。", swordKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return Msg("あぁ、きっといつか君の作った装備で魔王を倒してみせるよ。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return GetItem(tateDef);
			tateMoratta = true;
			// ClickHelm calls the same check, so the two items can be collected in either order.
			// Whichever arrives second triggers the reveal.
			KenAndTateCheck();
		}
	}

	public void OnClickSword()
	{
		Novel(ClickSword());
	}

	/// <summary>
	/// Same three-way choice as ClickBukiya, aimed at bouguya. Only the third answer adds a second
	/// follow-up line, and no flag changes on any branch.
	/// </summary>
	private IEnumerator ClickBouguya()
	{
		yield return Msg("そういえば最近愛しのヘルムが武器屋の息子のソードに影響されて剣なんか作りはじめやがって・・・", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("冗談じゃないぜ、あんたもそう思うだろ？", bouguyaKao, NewNovelScreenMgr.FaceType.Right);
		yield return Options("ほめる", "けなす", "黙る");
		if (selectedOptionIndex == 0)
		{
			yield return Msg("いい剣じゃないか。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Seq(DOTween.Sequence().JumpTwice(bouguya.GetComponent<RectTransform>()));
			App.instance.PlaySE(App.instance.manukeSE);
			yield return Msg("いい剣だと！うちの娘は立派な防具やになるんだ！剣なんかつくってどうする！", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
		else if (selectedOptionIndex == 1)
		{
			yield return Msg("ひどいできだ。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Seq(DOTween.Sequence().JumpTwice(bouguya.GetComponent<RectTransform>()));
			App.instance.PlaySE(App.instance.manukeSE);
			yield return Msg("ふざけるなうちの娘のかわいさをなめるなよ！", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
		else if (selectedOptionIndex == 2)
		{
			yield return Msg("・・・", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Msg("なるほど・・・あんたは信用できる人間みたいだな。その目、うちの娘のかわいさに一目惚れしたんだろ。", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return Msg("だが勇者とはいえ娘はやれんな、だが、もしも武器屋の息子と別れさせてくれるなら考えてやってもいいがな。", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		}
	}

	public void OnClickBouguya()
	{
		Novel(ClickBouguya());
	}

	/// <summary>
	/// Narration with no face sprite. It is handed to BlackoutGameOver as the ending text for the
	/// first choice in ClickHelm.
	/// </summary>
	private IEnumerator GameOverWakarero()
	{
		yield return Msg("町の外に飛び出すヘルム。", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
		yield return Msg("そこに潜んでいた魔王からの刺客モンスターが彼女を傷つけた。", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
	}

	private IEnumerator GameOverRorikon()
	{
		yield return Msg("勇者はロリコン勇者として有名になり、人々からの信頼を失い、", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
		yield return Msg("最終的にほんとにロリコンになった。", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
	}

	/// <summary>
	/// Stays silent once kenMoratta is set. The first two options end the run through
	/// BlackoutGameOver with different end types. Only the third grants kenDef.
	/// </summary>
	private IEnumerator ClickHelm()
	{
		if (kenMoratta)
		{
			yield break;
		}
		yield return Msg("勇者様、もしかして私の剣を見に来てくれたの？", helmKao, NewNovelScreenMgr.FaceType.Right);
		yield return Options("ソードと別れろ", "俺とつきあわないか", "そうだ。いい剣だな。\nきっといつか二人を認めてもらえるだろう");
		// Hides the panel before branching, so the blackout or fade starts without the question
		// still showing.
		HideMsgPanel();
		if (selectedOptionIndex == 0)
		{
			yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.WAKARERO, GameOverWakarero());
		}
		else if (selectedOptionIndex == 1)
		{
			// OnEnable deactivates kishidan and zeroes its alpha, so it must be activated before
			// the 1-second fade to full opacity can be seen.
			kishidan.gameObject.SetActive(true);
			yield return Seq(DOTween.Sequence().Append(kishidan.DOFade(1f, 1f)));
			yield return Msg("貴様！何をしている！このロリコンがぁ！", kishidanKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return Msg("ち、違うんです！そんなことは言うつもりがなかったのに、なぜか口が勝手に！！", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.ROLICON, GameOverRorikon());
		}
		else if (selectedOptionIndex == 2)
		{
			yield return Msg("ありがとう勇者様！よかったらこの剣使ってね！！", helmKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return GetItem(kenDef);
			kenMoratta = true;
			KenAndTateCheck();
		}
	}

	/// <summary>
	/// Has no effect until both flags are true. It is called from both item-granting paths.
	/// </summary>
	private void KenAndTateCheck()
	{
		if (kenMoratta && tateMoratta)
		{
			seiken.SetActive(true);
			koyakku.SetActive(true);
			view3Bukiya.SetActive(true);
			view3Bouguya.SetActive(true);
			view3Sword.SetActive(true);
			view3Helm.SetActive(true);
			// This is the flag OnView requires before it will start the encounter.
			koyakkuSyutsugen = true;
		}
	}

	public void OnClickHelm()
	{
		Novel(ClickHelm());
	}

	/// <summary>
	/// Hides the four first-view characters and switches to the battle BGM. The first choice
	/// (shield) shakes the stage and ends in SWORD_TATE. The second choice first plays a white
	/// flash, then asks again. Attacking with the sword ends in HELM_KEN, and attacking with the
	/// shield defeats koyakku.
	/// </summary>
	private IEnumerator KoyakkuToujou()
	{
		bukiya.SetActive(false);
		bouguya.SetActive(false);
		sword.SetActive(false);
		helm.SetActive(false);
		App.instance.PlayBGM(App.instance.sentouBGM);
		// Cached because it is reused by every jump, scale and punch tween that follows.
		RectTransform koyakkuT = koyakku.GetComponent<RectTransform>();
		yield return new WaitForSeconds(0.1f);
		Sequence seq = DOTween.Sequence().JumpTwice(koyakkuT);
		yield return Seq(seq);
		yield return Msg("けぇーけっけっけ！！見つけたぞぉ！！勇者！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("魔王城近隣の村の会、会長のコヤック様がその首をとって魔王様に届けてやるぜ！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return new WaitForSeconds(0.1f);
		yield return Msg("どうしよう・・・さすがの勇者様でも、何の装備もなきゃあんなモンスターに勝てないよ！！", helmKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
		yield return Msg("お父さん早く装備をもってきて！！", helmKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
		yield return Msg("だが・・・あのくそ武器屋なんぞの剣と一緒に装備されたくないし。", bouguyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("俺だってごめんだぜ。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("そんなこといってる場合かよ！！", swordKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
		seq = DOTween.Sequence().JumpTwice(koyakkuT);
		yield return Seq(seq);
		yield return Msg("ここが年貢の納め時だぞ！！！勇者ぁ！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		// ScaleXY here gets +0.05. The block branch later passes -0.05.
		seq = DOTween.Sequence().ScaleXY(koyakkuT, 0.05f);
		yield return Seq(seq);
		yield return Msg("モンスターが攻撃してきた！！", null, NewNovelScreenMgr.FaceType.None);
		yield return Options("ソードの盾で防御する", "ヘルムの剣で防御する");
		HideMsgPanel();
		if (selectedOptionIndex == 0)
		{
			App.instance.PlaySE(App.instance.naguruSE);
			seq = DOTween.Sequence();
			// Shakes this stage's own RectTransform for 1 second with strength 30 and 10
			// vibrations.
			seq.Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10));
			yield return Seq(seq);
			yield return Msg("やっぱりこの盾じゃ無理だったか･･･", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return stageScreenMgr.GoToEnd(Ends.EndType.SWORD_TATE);
		}
		else if (selectedOptionIndex == 1)
		{
			seq = DOTween.Sequence().ScaleXY(koyakkuT, -0.05f);
			yield return Seq(seq);
			App.instance.PlaySE(App.instance.kengaOretatokiSE);
			// Uses the screen manager's shared alphaFilter. It is activated only for this flash
			// and deactivated once the flash ends.
			Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
			filterImage.gameObject.SetActive(true);
			// Starts as white with alpha 0. It fades up over 0.25 s, holds for 0.5 s, then fades
			// out over 1 s, so the whole flash lasts 1.75 s.
			filterImage.color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
			seq = DOTween.Sequence();
			seq.Append(filterImage.DOFade(1f, 0.25f));
			seq.AppendInterval(0.5f);
			seq.Append(filterImage.DOFade(0f, 1f));
			yield return Seq(seq);
			filterImage.gameObject.SetActive(false);
			yield return Msg("お、防御できた。", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
			yield return Msg("な、なんだとぉーー！！！なんて頑丈な剣だ！？", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return Msg("まるで盾屋の技術の粋を集めて作られた盾剣とでもいうべきなのかー！？", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
			yield return new WaitForSeconds(0.25f);
			yield return Msg("さぁ、次は攻撃するぞ！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
			yield return Options("ヘルムの剣で攻撃する", "ソードの盾で攻撃する");
			HideMsgPanel();
			if (selectedOptionIndex == 0)
			{
				yield return new WaitForSeconds(0.2f);
				App.instance.PlaySE(App.instance.kendeKiruSE);
				// Looks up the child named "Slash" under koyakku. It is visible only while Anim
				// runs through the slashes sprites.
				Image slash = koyakku.transform.Find("Slash").GetComponent<Image>();
				slash.gameObject.SetActive(true);
				yield return Anim(slash, slashes, 0.02f);
				slash.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.5f);
				yield return Msg("こんな剣の攻撃がきくものか！！まるで切れ味がないではないか！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.HELM_KEN);
			}
			else if (selectedOptionIndex == 1)
			{
				yield return Msg("これでもくらえぇ！", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
				yield return new WaitForSeconds(0.3f);
				App.instance.PlaySE(App.instance.kendeKiruSE);
				Image slash = koyakku.transform.Find("Slash").GetComponent<Image>();
				slash.gameObject.SetActive(true);
				yield return Anim(slash, slashes, 0.02f);
				slash.gameObject.SetActive(false);
				seq = DOTween.Sequence();
				// Punches the scale by 0.05 on X and Y for 0.5 s, with 10 vibrations and
				// elasticity 1. SetRelative makes the punch relative to the current scale.
				seq.Append(koyakkuT.DOPunchScale(new Vector3(0.05f, 0.05f, 0f), 0.5f, 10, 1f).SetRelative());
				yield return Seq(seq);
				yield return Msg("ぐわぁーーー！！盾なのになんでそんな切れ味鋭いんだー！持つとき危ないじゃないかー！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				Image koyakkuImage = koyakku.GetComponent<Image>();
				seiken.gameObject.SetActive(true);
				// Join runs both 1-second fades together, so koyakku fades out while seiken fades
				// in.
				yield return Seq(DOTween.Sequence().Append(koyakkuImage.DOFade(0f, 1f)).Join(seiken.GetComponent<Image>().DOFade(1f, 1f)));
				// Deactivated after the fade so the invisible image no longer sits in the view.
				koyakku.gameObject.SetActive(false);
				App.instance.StopBGM();
				App.instance.PlaySE(App.instance.taositaSE);
				yield return Msg("コヤックを倒した！", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
				yield return new WaitForSeconds(0.6f);
				App.instance.PlayBGM(App.instance.kaiketuBGM);
				yield return new WaitForSeconds(0.5f);
				yield return Msg("勇者様ありがとうございました！！", swordKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("勇者様の姿を見て僕の父もヘルムちゃんのお父さんも考えを改めたみたいです。", swordKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("今後は二つの店を一緒にして、利用しやすくなるんですよ、勇者様もまた来てくださいね。", helmKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return new WaitForSeconds(0.2f);
				yield return Msg("気が向いたらな・・・", yuushaKao, NewNovelScreenMgr.FaceType.Left, autoProceed: true);
				// Set only at the very end of the winning path. The losing paths leave through
				// GoToEnd without setting it.
				koyakkuTaoshita = true;
			}
		}
	}

	/// <summary>
	/// Starts the encounter only when view 2 opens after both items are held and before the win.
	/// Any other index, or any other flag state, does nothing.
	/// </summary>
	public override void OnView(int index)
	{
		if (index == 2 && koyakkuSyutsugen && !koyakkuTaoshita)
		{
			Novel(KoyakkuToujou());
		}
	}
}
