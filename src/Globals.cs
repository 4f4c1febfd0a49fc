/*
 * Holds the shared slide and fade durations and small helpers for UI colour. It also opens a
 * settings panel that slides up from below the screen. The overlay passed to ShowSettingPanel
 * stays active while the panel moves and is turned off when the slide ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

// よく使うメソッドをまとめておく。
public static class Globals {

	public const float SLIDE_SCREEN_DUR = 0.5f;
	public const float SLIDE_MENU_DUR = 0.5f;
	public const float SLIDE_VIEW_DUR = 0.25f;
	public const float FADE_SCREEN_DUR = 0.25f;

	public static void SetAlpha(this Image image, float alpha) {
		var c = image.color;
		// Keeps red, green and blue and replaces only alpha.
		image.color = new Color(c.r, c.g, c.b, alpha);
	}

	public static void SetAlpha(this Text text, float alpha) {
		var c = text.color;
		text.color = new Color(c.r, c.g, c.b, alpha);
	}
	
	public static void SetColor(this Image image, Color32 color) {
		image.color = new Color32(color.r, color.g, color.b, color.a);
	}
	
	public static void ShowSettingPanel(GameObject settingPanelPrefab, RectTransform parent, GameObject alphaFilter) {
		alphaFilter.SetActive(true);
		
		// The instance is resized to match its parent's sizeDelta, so it covers the parent.
		var settingPanel = Object.Instantiate(settingPanelPrefab);
		var settingPanelT = settingPanel.GetComponent<RectTransform>();
		var panel = settingPanelT.Find("Panel");
		settingPanelT.SetParent(parent);
		settingPanelT.anchoredPosition = Vector2.zero;
		settingPanelT.localScale = Vector2.one;
		settingPanelT.sizeDelta = new Vector2(parent.sizeDelta.x, parent.sizeDelta.y);
		
		// Slideさせる
		var panelT = panel.GetComponent<RectTransform>();
		var originalY = panelT.anchoredPosition.y;
		// Starts the inner panel one full panel height below, so it slides up into view.
		panelT.anchoredPosition = new Vector2(0f, -settingPanelT.sizeDelta.y);

		// 0.5秒で展開
		Sequence seq = DOTween.Sequence()
			.Append(panelT.DOLocalMoveY(originalY, SLIDE_MENU_DUR))
			.AppendCallback(() => {
				// Turning off the overlay here makes it last exactly as long as the 0.5 s slide.
				alphaFilter.SetActive(false);
			});
		seq.Play();
	}
}
