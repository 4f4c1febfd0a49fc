/*
 * Moves the final sword gently up and down while its Draggable component exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

// 最後の剣を管理する
public class LastKen : MonoBehaviour {
	public int stageNumber;

	private Draggable draggable;
	private Transform t;
	private float startY;

	public bool isDragging {
		get { return draggable.dragging; }
	}
	
	void Awake() {
		draggable = GetComponent<Draggable>();
		t = transform;
		startY = t.localPosition.y;
	}

	void Update() {
		if (!draggable) return;

		// The sword bobs 10 units around its start height, with one cycle about every 3.14 s (2π /
		// 2).
		t.localPosition = new Vector3(t.localPosition.x, startY + 10*Mathf.Sin(Time.time*2), t.localPosition.z);
	}
}
