/*
 * Turns input into movement, jumps, item use and camera turns for the local player each frame.
 * Touches that begin inside the on-screen pad (Test.sDPadBackground) steer or jump, while touches
 * that begin elsewhere pan the view or, as short taps off the UI solids, use an item; in the
 * Windows editor the mouse on the pad and the W, A, S, D and Space keys do the same. Movement is a
 * 2D vector rotated by yaw, and pitch and yaw are written into Test.sView's rotation every frame.
 * The static view objects it reads are assigned in Test.Start.
 */
using System;
using UnityEngine;

public class Player : Entity
{
	public static Player local;

	public Player (Vector3 pos) : base(pos)
	{

	}

	/// <summary>
	/// Viewport position where each finger first touched, indexed by fingerId, so every later phase
	/// of a touch is judged by where it started rather than where it is now.
	/// </summary>
	static Vector2[] startTouchPoses = new Vector2[999];
	static string debugText = string.Empty;

	public override void Start ()
	{
		walkForce = 100;

		maxSpeed = 5;
		maxStep = 0.6f;
		jumpForce = 8;

		gravity = 15;
		horizontalFriction = 10;
		verticalFriction = 0;

		reach = 8;

		// width also sets the horizontal eye offset in GetCameraPos.
		width = 0.8f;
		height = 1.8f;

		Debug.Log ("Player Created");
	}

	public override void UpdateEveryFrame (float delta)
	{
		// Cleared every frame, so the player moves only while a pad touch, mouse press or key is
		// held this frame.
		movement = Vector2.zero;

		if (!Controls.fullInvOpen) {

			// Builds the pad's rectangle in viewport units: sizeDelta over 600 treats 600 UI units
			// as one viewport height, and the x size is divided by the aspect because viewport x
			// is a fraction of the width. A 150-unit pad on a 16:9 screen is 0.25 high and about
			// 0.14 wide.
			RectTransform rt = (RectTransform)Test.sDPadBackground.transform;
			Vector2 centerPos = Camera.main.ScreenToViewportPoint (rt.position);
			Vector2 rtSize = (rt.sizeDelta / 600f);
			rtSize.x /= Camera.main.aspect;
			Vector2 bottomLeft = centerPos - (rtSize / 2f);

			Vector2 mouseViewPos = Camera.main.ScreenToViewportPoint (Input.mousePosition);
			Vector2 mousePosToBottomLeft = mouseViewPos - bottomLeft;
			// Mouse position as a fraction of the pad, 0 to 1 on each axis when inside it.
			Vector2 mousePosToBottomLeftPercent = new Vector2 (mousePosToBottomLeft.x / rtSize.x, mousePosToBottomLeft.y / rtSize.y);

			if (Application.platform == RuntimePlatform.WindowsEditor) {
				debugText = "Debug - Windows" + Environment.NewLine;
				debugText += pos + Environment.NewLine;
				if (Input.GetMouseButton (0)) {
					// Direction from the pad center, rotated by -yaw into world axes. With yaw =
					// π/2 a press straight up, (0, 1), gives (1, 0), the same vector GetMovement
					// returns for "up" at that yaw.
					Vector2 normalizedInPad = (mousePosToBottomLeftPercent - new Vector2 (0.5f, 0.5f)).normalized;
					movement.x = normalizedInPad.x * (float)Math.Cos (-yaw) - normalizedInPad.y * (float)Math.Sin (-yaw);
					movement.y = normalizedInPad.x * (float)Math.Sin (-yaw) + normalizedInPad.y * (float)Math.Cos (-yaw);
				}
			}

			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.GetTouch (i);
				if (touch.phase == TouchPhase.Began) {
					startTouchPoses [touch.fingerId] = Camera.main.ScreenToViewportPoint (touch.position);
				}

				Vector2 viewPos = Camera.main.ScreenToViewportPoint (touch.position);
				Vector2 posToBottomLeft = viewPos - bottomLeft;
				Vector2 posToBottomLeftPercent = new Vector2 (posToBottomLeft.x / rtSize.x, posToBottomLeft.y / rtSize.y);

				Vector2 startTouchPos = startTouchPoses [touch.fingerId];
				Vector2 startPosToBottomLeft = startTouchPos - bottomLeft;
				Vector2 startPosToBottomLeftPercent = new Vector2 (startPosToBottomLeft.x / rtSize.x, startPosToBottomLeft.y / rtSize.y);

				// Only touches that began on the pad steer, so a finger that slides off the pad
				// keeps steering instead of turning into a pan.
				if (startPosToBottomLeftPercent.x >= 0 && startPosToBottomLeftPercent.y >= 0 && startPosToBottomLeftPercent.x <= 1 && startPosToBottomLeftPercent.y <= 1) {
					bool inLeftThird = posToBottomLeftPercent.x <= 1f / 3f;
					bool inRightThird = posToBottomLeftPercent.x >= 2f / 3f;
					bool inBottomThird = posToBottomLeftPercent.y <= 1f / 3f;
					bool inTopThird = posToBottomLeftPercent.y >= 2f / 3f;

					// The pad is a 3 by 3 grid: a touch in the center cell, say (0.5, 0.5), jumps
					// and sets no movement, and any outer cell moves toward the touch from the pad
					// center.
					if (!inLeftThird && !inRightThird && !inBottomThird && !inTopThird) {
						Jump ();
					} else {
						Vector2 normalizedInPad = (posToBottomLeftPercent - new Vector2 (0.5f, 0.5f)).normalized;

						movement.x = normalizedInPad.x * (float)Math.Cos (-yaw) - normalizedInPad.y * (float)Math.Sin (-yaw);
						movement.y = normalizedInPad.x * (float)Math.Sin (-yaw) + normalizedInPad.y * (float)Math.Cos (-yaw);
					}
				} else {
					//Detect if touch landed on ui button
					bool isOverSolidUI = false;
					// A touch that starts on any listed UI solid cannot count as a tap; null
					// entries are skipped.
					for (int j = 0; j < Test.sOtherUISolids.Length; j++) {

						GameObject uiObj = Test.sOtherUISolids [j];
						if (uiObj != null) {
							RectTransform uiRT = (RectTransform)uiObj.transform;
							Vector2 uiPosCenter = Camera.main.ScreenToViewportPoint (uiRT.position);
							Vector2 uiRTSize = (uiRT.sizeDelta / 600f);
							uiRTSize.x /= Camera.main.aspect;
							Vector2 uiBottomLeft = uiPosCenter - (uiRTSize / 2f);
							Vector2 uiTopRight = uiPosCenter + (uiRTSize / 2f);

							if (startTouchPos.x >= uiBottomLeft.x && startTouchPos.y >= uiBottomLeft.y && startTouchPos.x <= uiTopRight.x && startTouchPos.y <= uiTopRight.y) {
								isOverSolidUI = true;
								break;
							}
						}
					}

					//detect tap for on tap actions
					if (!isOverSolidUI && touch.phase == TouchPhase.Ended) {
						// A tap moves less than 0.03 viewport units between start and end, and the
						// item is used at the start point.
						if ((startTouchPos - viewPos).magnitude < 0.03f) {
							Controls.UseItem (startTouchPoses [touch.fingerId]);
						}
					}

					//touch pan
					Vector2 scrollVec = (touch.deltaPosition / Screen.width) * Controls.lookSensitivity;
					// Both axes divide by the screen width, so horizontal and vertical drags turn
					// at the same rate; dragging up lowers pitch.
					yaw += scrollVec.x;
					pitch -= scrollVec.y;
				}
			}
		}

		// Pitch stays between straight up and straight down, and radians are turned into degrees
		// for eulerAngles. The arrow keys below change pitch and yaw after this write, so their
		// effect shows on the next frame.
		pitch = Mathf.Clamp (pitch, -Mathf.PI / 2, Mathf.PI / 2);
		Test.sView.transform.eulerAngles = (new Vector3 (pitch, yaw, 0) / Mathf.PI) * 180;

		if (Input.GetKey (KeyCode.UpArrow)) {
			pitch -= 2f * Time.deltaTime;
		}
		if (Input.GetKey (KeyCode.DownArrow)) {
			pitch += 2f * Time.deltaTime;
		}
		if (Input.GetKey (KeyCode.LeftArrow)) {
			yaw -= 2f * Time.deltaTime;
		}
		if (Input.GetKey (KeyCode.RightArrow)) {
			yaw += 2f * Time.deltaTime;
		}

		if (Input.GetKeyDown (KeyCode.RightControl)) {
			// Uses the item at the center of the view.
			Controls.UseItem (new Vector2 (0.5f, 0.5f));
		}

		if (Application.platform == RuntimePlatform.WindowsEditor) {
			up = Input.GetKey (KeyCode.W);
			down = Input.GetKey (KeyCode.S);
			left = Input.GetKey (KeyCode.A);
			right = Input.GetKey (KeyCode.D);

			if (Input.GetKeyDown (KeyCode.Space)) {
				jump = true;
			}

			// Keys act only when the mouse and touches set no movement. When several are held the
			// last check wins, so W with D gives "right".
			if (movement == Vector2.zero) {
				string dir = string.Empty;
				if (up)
					dir = "up";
				if (down)
					dir = "down";
				if (left)
					dir = "left";
				if (right)
					dir = "right";
				if (jump) {
					Jump ();
				}

				movement = GetMovement (dir);
			}
		}
	}

	public override void GetInput (float delta)
	{
		if (Input.GetKeyDown (KeyCode.Space)) {
			jump = true;
		}
	}

	public override void PostUpdate (float delta)
	{
		Test.sView.transform.position = GetCameraPos ();
	}

	void OnGUI ()
	{
		GUI.Label (new Rect (5, 5, Screen.width, Screen.height), debugText);
	}

	/// <summary>
	/// Eye point is half the width in on x and z and 1.5 up, so with width 0.8 the offset is (0.4,
	/// 1.5, 0.4).
	/// </summary>
	public Vector3 GetCameraPos ()
	{
		return pos + new Vector3 (width / 2f, 1.5f, width / 2f);
	}

	/// <summary>
	/// Unit vector for one key direction at the current yaw, with y as forward; yaw 0 gives (0, 1)
	/// for "up" and (1, 0) for "right". Any other string, including empty, gives zero.
	/// </summary>
	Vector2 GetMovement (string dir)
	{
		if (dir == "up")
			return new Vector2 (Mathf.Sin (yaw), Mathf.Cos (yaw));
		if (dir == "down")
			return new Vector2 (-Mathf.Sin (yaw), -Mathf.Cos (yaw));
		if (dir == "right")
			return new Vector2 (Mathf.Cos (yaw), -Mathf.Sin (yaw));
		if (dir == "left")
			return new Vector2 (-Mathf.Cos (yaw), Mathf.Sin (yaw));
		return Vector2.zero;
	}
}
