/*
 * Lets an inventory UI image be dragged by following the pointer with a copy of it, not the image
 * itself. The first drag event checks the item and builds the copy, later move events reposition
 * it, and the end event destroys it. The `dragging` flag links the three handlers, so a refused
 * start also silences the other two. An attached Item is told when dragging starts and stops,
 * which lets the stage know what is being carried.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	[HideInInspector]
	public bool dragging;
	private Transform canvasTran;
	private GameObject draggingObject;

	void Awake() {
		// Uses the grandparent as the layer for the copy, so this object must sit two levels below
		// it.
		canvasTran = transform.parent.parent;
	}
	
	public void OnBeginDrag(PointerEventData pointerEventData) {
		// 非表示状態のアイテムはドラッグできない
		var item = GetComponent<Item>();
		if (item != null) {
			if (!item.visible) {
				// Returns before `dragging` is set, so OnDrag and OnEndDrag ignore the rest of
				// this gesture.
				return;
			}
			item.SetDragging(true);
		}

		CreateDragObject();
		draggingObject.transform.position = pointerEventData.position;
		dragging = true;
		
		return;
	}
	
	public void OnDrag(PointerEventData pointerEventData) {
		if (!dragging) return;

		draggingObject.transform.position = pointerEventData.position;
		return;
	}
	
	public void OnEndDrag(PointerEventData pointerEventData) {
		if (!dragging) return;

		// Undoes the alpha of 0 set in CreateDragObject, so the slot's image shows again.
		GetComponent<Image>().SetAlpha(1);
		Destroy(draggingObject);
		var item = GetComponent<Item>();
		if (item != null) {
			item.SetDragging(false);
		}

		dragging = false;
		return;
	}

	private void CreateDragObject() {
		draggingObject = new GameObject("Dragging Object");
		draggingObject.transform.SetParent(canvasTran);
		// Moving the copy to the last sibling draws it above the other children of the layer.
		draggingObject.transform.SetAsLastSibling();
		draggingObject.transform.localScale = Vector3.one;

		var canvasGroup = draggingObject.AddComponent<CanvasGroup>();
		// The copy no longer catches raycasts, so a drop reaches whatever lies beneath the
		// pointer.
		canvasGroup.blocksRaycasts = false;

		var draggingObjectImage = draggingObject.AddComponent<Image>();
		
		var curImage = GetComponent<Image>();
		draggingObjectImage.sprite = curImage.sprite;
        draggingObjectImage.rectTransform.sizeDelta = curImage.rectTransform.sizeDelta;
		draggingObjectImage.color = curImage.color;
		draggingObjectImage.material = curImage.material;
       	draggingObjectImage.type = Image.Type.Simple;
		draggingObjectImage.preserveAspect = true;
		
		GetComponent<Image>().SetAlpha(0);
	}
}
