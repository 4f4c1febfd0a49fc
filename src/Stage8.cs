/*
 * Runs one stage scene in which each public click or drop handler starts a dialogue coroutine
 * through Novel, and the coroutines share two flags that OnEnable resets. Clicking `ken` hides it
 * and grants kitanaiKenDef. Dropping that item on the maid swaps it for kireinaKenDef only after
 * the second option in ClickMaid, otherwise it jumps to an end. On the lake, kitanaiKenDef leads
 * to an end, while kireinaKenDef opens a four-way choice in which only the last option calls
 * StageClear.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Stage8 : Stage
{
	public GameObject ken;

	public RectTransform sei;

	public ItemDef kitanaiKenDef;

	public ItemDef kireinaKenDef;

	/// <summary>
	/// Set only by the second option in ClickMaid; it silences later maid clicks and decides what
	/// DropMaid does.
	/// </summary>
	private bool negiratta;

	/// <summary>
	/// Set once DropMaid has granted kireinaKenDef, so the exchange cannot repeat.
	/// </summary>
	private bool kireinaKenGot;

	public Sprite seiKao;

	public Sprite maidKao;

	public Sprite hinoSeiKao;

	public Sprite kazenoSeiKao;

	/// <summary>
	/// Nullable so OnEnable can tell whether the real scale has been recorded yet.
	/// </summary>
	private float? originalSeiScaleY;

	private void OnEnable()
	{
		// Recorded only once because the next line flattens `sei` to 0. If the stage were disabled
		// while still flattened and this ran again, it would record 0 and the grow tween in
		// DropMizuumi would stay invisible.
		if (!originalSeiScaleY.HasValue)
		{
			originalSeiScaleY = sei.localScale.y;
		}
		// Hides `sei` by collapsing Y to 0 until an item is dropped on the lake; X is kept and Z
		// forced to 1.
		sei.localScale = new Vector3(sei.localScale.x, 0f, 1f);
		// Re-shows `ken`, which ClickKen deactivates, so every entry to the stage starts fresh.
		ken.SetActive(true);
		negiratta = false;
		kireinaKenGot = false;
	}

	public void OnClickMizuumi()
	{
		Novel(ClickMizuumi());
	}

	private IEnumerator ClickMizuumi()
	{
		yield return Msg("あー･･･だるいわねぇ･･･、", seiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg("毎日斧落としにくるきこりうざすぎうちなんだけど。", seiKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnClickHi()
	{
		Novel(ClickHi());
	}

	private IEnumerator ClickHi()
	{
		yield return Msg("おっすおら火の精霊！！", hinoSeiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg("湖の精霊に話しかけるなら気をつけた方が良いぜ。まじで飢えてるからな。", hinoSeiKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnClickKaze()
	{
		Novel(ClickKaze());
	}

	private IEnumerator ClickKaze()
	{
		yield return Msg("女の子にお願いするなら、まずはご機嫌とってからよね。", kazenoSeiKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnDropMizuumi()
	{
		Novel(DropMizuumi());
	}

	private IEnumerator DropMizuumi()
	{
		// kitanaiKenDef is tried first; if UseItem succeeds for it, the kireinaKenDef branch is
		// never reached.
		if (stageScreenMgr.UseItem(kitanaiKenDef.itemName, true))
		{
			// Grows `sei` back to its recorded height over one second and waits for the tween
			// before any dialogue.
			yield return Seq(DOTween.Sequence().Append(sei.DOScaleY(originalSeiScaleY.Value, 1f)));
			// The shake is started without waiting, so it plays alongside the sound and the
			// message.
			DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
			App.instance.PlaySE(App.instance.bodyblowSE);
			yield return Msg("こらぁーーー！！！", seiKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg("なにきったない剣、湖に落としてんのよ！！喧嘩うってんの！？", seiKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return stageScreenMgr.GoToEnd(Ends.EndType.KITANAI_KEN, true);
		}
		else
		{
			// When neither item can be used, the coroutine ends with no change.
			if (!stageScreenMgr.UseItem(kireinaKenDef.itemName, true))
			{
				yield break;
			}
			yield return Seq(DOTween.Sequence().Append(sei.DOScaleY(originalSeiScaleY.Value, 1f)));
			yield return Msg("はぁーだるいわねぇ、", seiKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg("はい、あなたの落とした剣はこの金の剣ですか、それともこの銀の剣ですか･･･？", seiKao, NewNovelScreenMgr.FaceType.Right, false);
			// selectedOptionIndex 0–2 each lead to an end; index 3, or any other value, falls to
			// the final branch that clears the stage.
			yield return Options(new string[] { "金の剣", "銀の剣", "ふつうの剣", "君、かわいいね。\n良かったら俺と宿屋行かない？" });
			HideMsgPanel();
			if (selectedOptionIndex == 0)
			{
				DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				App.instance.PlaySE(App.instance.bodyblowSE);
				yield return Msg("よくぶかいわね！ゴミ野郎！！", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.YOKUBUKAI, true);
			}
			else if (selectedOptionIndex == 1)
			{
				DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				App.instance.PlaySE(App.instance.bodyblowSE);
				yield return Msg("ちょっとよくぶかいわね！このおたんこなす野郎！！", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.CHOTTO_YOKUBUKAI, true);
			}
			else if (selectedOptionIndex == 2)
			{
				yield return Msg("あんた偉いわね･･･", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				// Here the shake comes after a first line, so the reply turns only on the second
				// message.
				DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				App.instance.PlaySE(App.instance.bodyblowSE);
				yield return Msg("っていうとでも思った！？", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return Msg("もうこのパターンどうせ知ってるんでしょ！あんたの心は私にはお見通しよ！！", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.OMITOOSHI, true);
			}
			else
			{
				// Only this branch switches the BGM before dialogue, and it finishes with
				// StageClear instead of GoToEnd.
				App.instance.PlayBGM(App.instance.kaiketuBGM);
				yield return Msg("え･･･どきっ、そんなこと人間に言われたの初めて･･･", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return Msg("私で良かったらつれてってください。", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return Msg("そうだこれ良かったらこの湖に落ちてた聖剣です、これももらってください。", seiKao, NewNovelScreenMgr.FaceType.Right, true);
				stageScreenMgr.StageClear();
			}
		}
	}

	public void OnClickMaid()
	{
		Novel(ClickMaid());
	}

	private IEnumerator ClickMaid()
	{
		// Once negiratta is true, further clicks on the maid show nothing.
		if (!negiratta)
		{
			yield return Msg("今日はお休みをもらったので、休み中です。暇だなー･･･", maidKao, NewNovelScreenMgr.FaceType.Right, false);
			yield return Options(new string[] { "俺と一緒に遊ぼ", "毎日ご苦労様です" });
			HideMsgPanel();
			if (selectedOptionIndex == 0)
			{
				yield return Msg("勇者のくせにナンパですか･･･", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				App.instance.PlaySE(App.instance.okorareruSE);
				yield return Msg("そんなことしてる暇があったら聖剣をあつめなさい！！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.NANPA, true);
			}
			else
			{
				yield return Msg("勇者にねぎらってもらえるなんて･･･複雑ですけど嬉しいです！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				negiratta = true;
			}
		}
	}

	public void OnDropMaid()
	{
		Novel(DropMaid());
	}

	private IEnumerator DropMaid()
	{
		// The && short-circuits, so after the exchange UseItem is not called and kitanaiKenDef is
		// not used up.
		if (!kireinaKenGot && stageScreenMgr.UseItem(kitanaiKenDef.itemName, true))
		{
			if (negiratta)
			{
				// Reached only after the friendly option in ClickMaid.
				yield return Msg("これ何ですか？汚いですね。良かったら綺麗にしますよ！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return GetItem(kireinaKenDef);
				kireinaKenGot = true;
			}
			else
			{
				// Without that option, dropping the item leads to the JAMA end.
				DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				App.instance.PlaySE(App.instance.okorareruSE);
				yield return Msg("今日はお休み中です！！女の子のプライベートを邪魔しちゃだめですよ！！", maidKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return stageScreenMgr.GoToEnd(Ends.EndType.JAMA, true);
			}
		}
	}

	public void OnClickKen()
	{
		Novel(ClickKen());
	}

	private IEnumerator ClickKen()
	{
		// Deactivates `ken` before granting the item, so the object is hidden until OnEnable shows
		// it again.
		ken.SetActive(false);
		yield return GetItem(kitanaiKenDef);
	}
}
