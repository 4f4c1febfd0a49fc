/*
 * Runs a stage with two villages of characters. The plain villagers show fixed lines through
 * MsgNovel. The two leaders form a chain: ClickElfOsa sets pantsuTottekoiYes, and only after that
 * does ClickDaElfOsa offer choices. One of those choices grants pantsuDef and sets pantsuMoratta.
 * Dropping the item on the first leader consumes it and clears the stage, and OnEnable resets both
 * flags.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Stage5 : Stage
{
	public ItemDef pantsuDef;

	private bool pantsuTottekoiYes;

	private bool pantsuMoratta;

	public Sprite elfKao;

	public Sprite elfOsaKao;

	public Sprite daElfKao;

	public Sprite daElfOsaKao;

	private void OnEnable()
	{
		pantsuTottekoiYes = false;
		pantsuMoratta = false;
	}

	public void OnClickElf1()
	{
		MsgNovel("ここはエルフの村です。", elfKao, NewNovelScreenMgr.FaceType.Right);
	}

	public void OnClickElf2()
	{
		MsgNovel("うちの里の長ってダークエルフの長と仲悪いのよね・・・なんでかしら？", elfKao, NewNovelScreenMgr.FaceType.Right);
	}

	public void OnClickElf3()
	{
		MsgNovel(elfKao, NewNovelScreenMgr.FaceType.Right, "噂ではうちの長ってダークエルフの長のナディアに禁断の恋をしてるとか。", "・・・なんてね♪そんなわけないよね…？");
	}

	/// <summary>
	/// Goes silent once pantsuTottekoiYes is set, so the request plays at most once per enable.
	/// </summary>
	private IEnumerator ClickElfOsa()
	{
		if (pantsuTottekoiYes)
		{
			yield break;
		}
		yield return Msg("なんだ、お前？聖剣を探しているだと？", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("そういえば、何かそんな感じのものを拾った気がするな、", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("なに？ ほしいだと？", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("ふむ、ならばダークエルフの長に何かイヤガラセしてこい。", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("た、たとえばパンチュとってくるとか・・・", elfOsaKao, NewNovelScreenMgr.FaceType.Right);
		// The only way out of the loop is option 0. Picking option 1 waits 0.25 s and shows the
		// same options again, and any other index repeats them at once.
		while (true)
		{
			yield return Options("はい", "いいえ");
			if (selectedOptionIndex == 0)
			{
				break;
			}
			if (selectedOptionIndex == 1)
			{
				yield return new WaitForSeconds(0.25f);
			}
		}
		// Hides the panel left showing by the last prompt before the closing line.
		HideMsgPanel();
		yield return Msg("おぬしもなかなかの悪だな、まぁ気にするな、ダークエルフにするイヤガラセは善行のようなものだから。", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		pantsuTottekoiYes = true;
	}

	public void OnClickElfOsa()
	{
		Novel(ClickElfOsa());
	}

	/// <summary>
	/// Ends with no dialogue when UseItem returns false for pantsuDef's name. Otherwise three lines
	/// play, and StageClear is called only after they finish.
	/// </summary>
	private IEnumerator DropElfOsa()
	{
		bool use = stageScreenMgr.UseItem(pantsuDef.itemName);
		if (!use)
		{
			yield break;
		}
		yield return Msg("うひょ！？", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("ほ、ほんとにとってきたのね・・・ま、まさか本当にとってこれるとは思ってなかったわ。", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("これは私が厳重に管理しておくとして対価としてこの剣をあげるわ。", elfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		stageScreenMgr.StageClear();
	}

	public void OnDropElfOsa()
	{
		Novel(DropElfOsa());
	}

	public void OnClickDaElf1()
	{
		MsgNovel("ここはダークエルフの村です。", daElfKao, NewNovelScreenMgr.FaceType.Right);
	}

	public void OnClickDaElf2()
	{
		MsgNovel(daElfKao, NewNovelScreenMgr.FaceType.Right, "うちの里の長ってエルフの長と仲悪いのよね・・・", "やっぱり胸の大きさが違う者同士で仲良くするのって大変なのかしら。");
	}

	public void OnClickDaElf3()
	{
		MsgNovel(daElfKao, NewNovelScreenMgr.FaceType.Right, "噂ではうちの長ってたくましい人間の男が好きらしいわ・・・", "あなたって勇者なの？ぴったりね。");
	}

	/// <summary>
	/// Silent once pantsuMoratta is set. Before pantsuTottekoiYes is set, only the two opening
	/// lines play and no choice appears.
	/// </summary>
	private IEnumerator ClickDaElfOsa()
	{
		if (pantsuMoratta)
		{
			yield break;
		}
		yield return Msg("なんだ、お前？聖剣を探しているだと？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		yield return Msg("そういえば、何かそんな感じのものをエルフの長が拾ったとか自慢してたな。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
		if (pantsuTottekoiYes)
		{
			yield return Msg("それで私に何のようだ？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right);
			yield return Options("パンツを頼む", "事情を説明する");
			if (selectedOptionIndex == 0)
			{
				yield return Msg("なにをする気だ！？パンツをくれだと？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("そ、それはつまりこの私と付き合いたいということだな。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				// The first option always ends the run with the DARK_ELF end type.
				yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.DARK_ELF, GameOverTsukiau());
			}
			else if (selectedOptionIndex == 1)
			{
				yield return Msg("なんだと！？私にいやがらせするように頼まれただと！？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("というかそれを言うとは・・・お前正直なやつだな。気に入ったぞ。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("しかし人間にいやがらせを頼むとはあいつもしょうもないやつだな。仮にもエルフとしての誇りはないのだろうか。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("・・・しかしいやがらせか。いいことを思いついたぞ。これをあいつに渡せ。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return GetItem(pantsuDef);
				yield return Msg("ちょっと前に村に入ってきた変態が頭にかぶっていたパンツだ。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				yield return Msg("それをあいつに渡して私のものだといえば、大丈夫だろう。", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, autoProceed: true);
				// Set after GetItem and the follow-up lines, so the item is already granted when
				// this leader falls silent.
				pantsuMoratta = true;
			}
		}
	}

	/// <summary>
	/// Narration with no face sprite, used as the DARK_ELF ending text.
	/// </summary>
	private IEnumerator GameOverTsukiau()
	{
		yield return Msg("その後、勇者はダークエルフの村で、ダークエルフの長の婿として幸せに暮らしましたとさ。", null, NewNovelScreenMgr.FaceType.None, autoProceed: true);
	}

	public void OnClickDaElfOsa()
	{
		Novel(ClickDaElfOsa());
	}
}
