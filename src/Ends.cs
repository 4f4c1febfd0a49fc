/*
 * Lists every ending, gives each one a title, and tells whether enough of them are seen to unlock
 * the new opening. Get pairs a title with the ending's position in the enum. App adds that title
 * to the end of the saved key, so renaming a title loses that ending's saved status. AllowNewOp
 * reads the seen flags that App loads into its shared dictionary.
 */
using System;
using System.Collections.Generic;

public class Ends {
	public enum EndType {
		SLIME_TUYOI,
		SLIME_POISON,
		NISE_SEIKEN,
		WAKARERO,
		ROLICON,
		SWORD_TATE,
		HELM_KEN,
		DARK_ELF,
		HOUTI,
		HENTAI,
		OSAWARI,
		RAMIA_NIKKI,
		MAOU,
		MAID_KOWAI,
		KITANAI_KEN,
		YOKUBUKAI,
		CHOTTO_YOKUBUKAI,
		OMITOOSHI,
		NANPA,
		JAMA,
		METUBOU,
		OROCHI_SIHAI,
		kUKKORO,
		MONBAN_KONOMI,
		MONBAN_KEKKON,
		WAIBAN,
		USO,
		HIKIKOMORI,
		
		/// <summary>
		/// NORMAL and TRUE stay last, after all other endings, so they have the highest indexes: 28
		/// and 29.
		/// </summary>
		NORMAL,
		TRUE,
	}
	
	private Dictionary<EndType, string> titles;
	
	public Ends() {
		titles = new Dictionary<EndType, string>();
		titles.Add(EndType.SLIME_TUYOI,    "魔王より強いスライム");
		titles.Add(EndType.SLIME_POISON,   "毒スライム");
		titles.Add(EndType.NISE_SEIKEN,    "偽物の聖剣");
		titles.Add(EndType.WAKARERO,       "おせっかい");
		titles.Add(EndType.ROLICON,        "ロリコン");
		titles.Add(EndType.SWORD_TATE,     "ソードの盾");
		titles.Add(EndType.HELM_KEN,       "ヘルムの剣");
		titles.Add(EndType.DARK_ELF,       "ダークエルフに婿入り");
		titles.Add(EndType.HOUTI,          "放置");
		titles.Add(EndType.HENTAI,         "変態勇者");
		titles.Add(EndType.OSAWARI,        "おさわり");
		titles.Add(EndType.RAMIA_NIKKI,    "ラミアの日記");
		titles.Add(EndType.MAOU,           "魔王の踊り");
		titles.Add(EndType.MAID_KOWAI,     "メイドは怖い");
		titles.Add(EndType.KITANAI_KEN,    "汚い剣");
		titles.Add(EndType.YOKUBUKAI,      "欲深い");
		titles.Add(EndType.CHOTTO_YOKUBUKAI, "ちょっと欲深い");
		titles.Add(EndType.OMITOOSHI,      "心はお見通し");
		titles.Add(EndType.NANPA,          "ナンパ勇者");
		titles.Add(EndType.JAMA,           "邪魔");
		titles.Add(EndType.METUBOU,        "村の滅亡");
		titles.Add(EndType.OROCHI_SIHAI,   "オロチの支配");
		titles.Add(EndType.kUKKORO,        "くっころ");
		titles.Add(EndType.MONBAN_KONOMI,  "門番の好み");
		titles.Add(EndType.MONBAN_KEKKON,  "結婚");
		titles.Add(EndType.USO,            "嘘");
		titles.Add(EndType.WAIBAN,         "魔王騎士団団長");
		titles.Add(EndType.HIKIKOMORI,     "ひきこもり");
		
		titles.Add(EndType.NORMAL,         "NORMAL END");
		titles.Add(EndType.TRUE,           "TRUE END");

		// Stops construction when an enum member has no title. Adding the same member twice
		// already throws in Add.
		if (titles.Count != Enum.GetNames(typeof(EndType)).Length) {
			throw new Exception();
		}
	}
	
	public int Length {
		get { return titles.Count; }
	}
	
	public End Get(EndType endType) {
		var title = titles[endType];
		// The index is the enum position, e.g. SLIME_TUYOI gives 0 and TRUE gives 29.
		var index = (int)endType;
		return new End(index, title);
	}
	
	// すべてのエンドを見たか
	public bool AllowNewOp() {
		var i = 0;
		foreach (var allowed in App.endStatuses.Values) {
			// 未クリアエンドが有った場合でも、最後のエンドが残り1つの場合はOK
			if (!allowed && i != this.Length - 1) {
				return false;
			}
			i++;
		}
		return true;
	}
	
	public struct End {
		public int index;
		public string title;
		
		public End(int index, string title) {
			this.index = index;
			this.title = title;
		}
	}
}
