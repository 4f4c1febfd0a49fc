/*
 * Shows one inventory slot: its sprite is set from a definition, it is hidden when the definition
 * is null, and drag and consume actions are reported to the stage.
 */
using UnityEngine.UI;
using UnityEngine;

// アイテムを管理する
public class Item : MonoBehaviour {
	public StageScreenMgr stageScreenMgr;
	public int index { get; private set; }
	public bool visible { get; private set; }

	void Awake() {
		// The slot number comes from its position among its siblings, so changing that order
		// renumbers slots.
		index = this.transform.GetSiblingIndex();
	}

	public void SetDragging(bool dragging) {
		if (dragging) {
			stageScreenMgr.SetDraggingItem(this);
		} else {
			stageScreenMgr.SetDraggingItem(null);
		}
	}

	// xボタンで消費した場合
	public void Consume() {
		stageScreenMgr.Consume(this);
	}

	private void SetVisible(bool visible) {
		this.visible = visible;

		var canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = visible ? 1 : 0;
		// A hidden slot is fully transparent and not interactable, and Draggable refuses to drag
		// it.
		canvasGroup.interactable = visible;
	}

	public void Sync(ItemDef itemDef) {
		if (itemDef != null) {
			SetVisible(true);
			this.GetComponent<Image>().sprite = itemDef.sprite;
		} else {
			SetVisible(false);
		}
	}
}
