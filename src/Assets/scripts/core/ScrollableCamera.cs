/*
 * Moves a camera up and down with touch drags. Each moved touch shifts the camera's y against the
 * finger's vertical motion, and an ended touch turns the distance and the accumulated touch time
 * into a speed.
 */
using UnityEngine;

public class ScrollableCamera : MonoBehaviour
{
	[SerializeField]
	private BoxCollider m_scrollableAreaCollider;
	[SerializeField]
	private VisualTextItem m_visualText;
	[SerializeField]
	private Camera m_scrollingCamera;
	
	public float m_ScrollingVelocity = 0f;
	float m_firstTouchPosY = 0f;
	float m_timeSinceTouch = 0f;
	
	bool m_scollingFast = false;
	float m_yVelocity = 0f;
	float m_velocity = 0f;
	
	void Start()
	{
		if (m_scrollingCamera == null)
		{
			// With no camera assigned, the one on the object tagged "ScrollingCam" is used.
			GameObject camObj = GameObject.FindGameObjectWithTag("ScrollingCam");
			m_scrollingCamera = camObj.GetComponent<Camera>();
		}
	}
	
	void Update()
	{
		foreach (UnityEngine.Touch touch in UnityEngine.Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				m_visualText.scrollToAnchor = false;
				m_firstTouchPosY = touch.position.y;
				m_timeSinceTouch += Time.deltaTime;
			}
			if (touch.phase == TouchPhase.Moved)
			{
				Vector3 trans = m_scrollingCamera.transform.position;
				// The sign is flipped, so with m_ScrollingVelocity 0.05 a finger moving up 10
				// pixels lowers the camera by 0.5.
				trans.y += touch.deltaPosition.y * -m_ScrollingVelocity;
				m_scrollingCamera.transform.position = trans;
				m_timeSinceTouch += Time.deltaTime;
			}
			if (touch.phase == TouchPhase.Ended)
			{
				// For a start at y 500, an end at 300 and 0.2 s of accumulated time, this gives
				// 200 / 2 = 100.
				m_velocity = System.Math.Abs((m_firstTouchPosY - touch.position.y) / (m_timeSinceTouch *10));
				m_timeSinceTouch = 0f;							
			}
		}
	}	
}
