/*
 * Plays a looping dance on a UI element and resets its position and rotation whenever it is
 * enabled. Modoru stops the loop and eases back to the starting pose.
 */
using UnityEngine;
using DG.Tweening;

public class MaouOdori : MonoBehaviour {

	private RectTransform t;
	private Vector3 originalPosition;
	private Quaternion originalRotation;
	private Sequence seq;
	
	void Awake() {
		t = GetComponent<RectTransform>();
		originalPosition = t.anchoredPosition;
		originalRotation = t.rotation;
	}

	void OnEnable() {
		t.anchoredPosition = originalPosition;
		// Resetting here means each enable starts from the stored pose, even if the last dance
		// stopped partway.
		t.rotation = originalRotation;
		seq = Odoru();
		seq.Play();
	}

	public Sequence Odoru() {
		// Four 0.7 s steps make a 2.8 s loop. The x moves of +20, -20, -20 and +20 add up to zero,
		// so each restart begins where the last one began, while the rotation swings to -5, 0, 5
		// and 0 degrees.
		seq = DOTween.Sequence()
			.Append(t.DOLocalMoveX(+20, 0.7f).SetRelative())
			.Join(t.DOLocalRotate(Vector3.forward * -5.0f, 0.7f))
			.Append(t.DOLocalMoveX(-20, 0.7f).SetRelative())
			.Join(t.DOLocalRotate(Vector3.zero, 0.7f))
			.Append(t.DOLocalMoveX(-20, 0.7f).SetRelative())
			.Join(t.DOLocalRotate(Vector3.forward * 5.0f, 0.7f))
			.Append(t.DOLocalMoveX(+20, 0.7f).SetRelative())
			.Join(t.DOLocalRotate(Vector3.zero, 0.7f))
		.SetLoops(-1, LoopType.Restart);
		return seq;
	}

	// 止まる
	public Sequence Modoru() {
		seq.Kill();
		// Returns a 0.25 s tween back to the stored position with zero rotation.
		Sequence _seq = DOTween.Sequence()
			.Append(t.DOAnchorPos(originalPosition, 0.25f))
			.Join(t.DOLocalRotate(Vector3.zero, 0.25f));
		return _seq;
	}

	void OnDisable() {
		seq.Kill();
	}
}
