using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using DG.Tweening;

/// <summary>
/// Reads one finger's drag as a normalized offset and turns it into a single swipe direction per
/// touch.
/// </summary>
public class SwipeControl : MonoBehaviour
{
	public enum Swipe{
		NONE=0,UP,DOWN,RIGHT,LEFT
	}
	public Vector2 deadZone = Vector2.zero; // Control when position is output
	public bool normalize = false; // Normalize output after the dead-zone?
	public Vector2 position; // [-1, 1] in x,y
	public float startX=0; // Initial position
	public float startY=0; // Initial position
	public bool fixedStickPosition = true;
	public bool centerAtTouch=true;
	public int stickMoveX = 150; // Stick move right and left
	public int stickMoveY = 150; // Stick move up and down
	public Rect touchzoneRelPos = new Rect (0.5f, 0.5f, 1f, 1f);
	private Rect touchzoneInset = new Rect (-100, -100, 200, 200);
	public int touchzoneMaxMoveX = 200;
	public int touchzoneMaxMoveY = 200;
	// Can the joystick move in x or y?
	public bool lockX;
	public bool lockY;
	public bool centerX = true; // Center position on horizontal axis
	public bool centerY = true; // Center position on Vertical axis
	public float gravityX = 1f;
	public float gravityY = 1f;
	public float timeX = 2f;
	public float timeY = 2f;
	
	private Vector2 positionLeft;
	private int lastFingerId = -1;		// To keep track of wich fingers are ours
	private float firstDeltaTime = 0.5f;
	private Vector2 fingerDownPos;
	private float fingerDownTime;
	private GUITexture gui;				// Joystick graphic
	public int xChannel=1;
	public int yChannel=2;
	private Rect guiInset;
	private Vector2 guiCenter;
	private Vector3 tmpv3;
	private Rect tmprect;
	private Color tmpclr;
	private Controller ctl;
	private Context ctx;
	private Vector2 touchPos2;
	private Vector2 touchPos1;
	private Vector2 touchPosOld;
	private float flagX;
	private float flagY;
	private float time1x;
	private float time1y;
	public float minSwipeLen=0.05f;
	private float swipeFlag=0;

	public void Start(){
		gui = (GUITexture)GetComponent(typeof(GUITexture));
		if(gui != null)
			guiInset = gui.pixelInset;
		// Calculate the center in real pixels
		guiCenter.x = transform.position.x * Screen.width;
		guiCenter.y = transform.position.y * Screen.height;
		tmprect = guiInset;
		tmprect.x = guiCenter.x + guiInset.x;
		tmprect.y = guiCenter.y + guiInset.y;
		if(gui != null)
		gui.pixelInset=tmprect;
		// These overwrite the inspector values with half the screen width and the full height.
		touchzoneMaxMoveX = Screen.width/2;
		touchzoneMaxMoveY = Screen.height;
		
		// Move the transform so it's a constant distance from the center
		transform.position = transform.position * 0;

		// Calculate touch zone in real pixels
		touchzoneInset.width = touchzoneRelPos.width * Screen.width;
		touchzoneInset.height = touchzoneRelPos.height * Screen.height;
		touchzoneInset.x = touchzoneRelPos.x * Screen.width - touchzoneInset.width / 2;
		touchzoneInset.y = touchzoneRelPos.y * Screen.height - touchzoneInset.height / 2;
		if (centerX) {
			position.x = 0;	
		}
		else{
			position.x = startX;
		}
		if (centerY) {
			position.y = 0;
		}
		else{
			position.y = startY;
		}
		if(gui != null)
		gui.pixelInset=tmprect;
	}
	
	public void Disable(){
		gameObject.active = false;
	}
	
	public void InitJoystick(){
		if (centerX) {
			position.x = 0;	// Initial 
		}
		else{
			position.x = startX;   // Initial 
		}
		if (centerY) {
			position.y = 0;	// Initial 
		}
		else{
			position.y = startY;   // Initial 
		}
	}
	
	/// <summary>
	/// Clears swipeFlag so the next touch can report a new swipe.
	/// </summary>
	public void ResetJoystick(){
		swipeFlag=0;
		if (centerX) {
			position.x = 0;
		} 
		if (centerY) {
			position.y = 0;
		}
		// Release the finger control and set the joystick back to the default position
		tmprect = guiInset;
		tmprect.x = guiCenter.x + position.x * stickMoveX + guiInset.x;
		tmprect.y = guiCenter.y + position.y * stickMoveY + guiInset.y;
		if(gui != null)
			gui.pixelInset=tmprect;
		lastFingerId = -1;
		positionLeft = position;
		fingerDownPos = Vector2.zero;
	}
	
	public bool IsFingerDown(){
		return (lastFingerId != -1);
	}
	
	public void LatchedFinger(int fingerId){
		// If another joystick has latched this finger, then we must release it
		if (lastFingerId == fingerId){
			ResetJoystick();
		}
	}
	
	public void Update1(){
		
	}

	public void Update(){
		ctx=Context.getContext();
		if (ctx == null) {
			return;
		}
		if (ctx.ctl == null) {
			return;
		}
		if (ctx.ctl.isLocked ()) {
			return;
		}
		if (ctx.getGX () == null) {
			return;
		}
		// Registers this control each frame so the ctx.getGX() object always refers to the active
		// instance.
		ctx.getGX ().setSwipeControl (this);

		int count = Input.touchCount;
		bool fingerDownNow = false;
		for(int i = 0; i < count ; i++){
			if(Input.GetTouch(i).fingerId == lastFingerId){
				fingerDownNow = true;
			}
		}
		// When the tracked finger is gone, position and the swipe latch reset before new touches
		// are read.
		if (!fingerDownNow) {
			ResetJoystick();
		}
		
		for(int i = 0; i < count ; i++){
			Touch t = Input.GetTouch (i);
			touchPos2 = t.position;
				
			// A new finger becomes the tracked one while no other is tracked, and its position is the
			// drag origin, so offsets are measured from where it touched down.
			if (lastFingerId == -1) {
				lastFingerId = t.fingerId;
				touchPos1.x = t.position.x;
				touchPos1.y = t.position.y;
			}
			if (lastFingerId == t.fingerId) {
				// The offset is a fraction of the screen; a 200 px move on a 1000 px wide screen
				// gives 0.2.
				position.x = (touchPos2.x - touchPos1.x) / Screen.width; 
				position.y = (touchPos2.y - touchPos1.y) / Screen.height; 
				touchPosOld.x = touchPos2.x;
				touchPosOld.y = touchPos2.y;
			}
		}
		
		// Clamp and change Y pos to -1 ... 1
		if (position.x > 1.0f) position.x = 1.0f;
		if (position.x < -1.0f) position.x = -1.0f;
		if (position.y > 1.0f) position.y = 1.0f;
		if (position.y < -1.0f) position.y = -1.0f;
		
		// Handle dead-zones ( -1 ... -deadZone.x ) and (deadZone.x .. 1 ) = 0
		float absoluteX = Mathf.Abs (position.x);
		float absoluteY = Mathf.Abs (position.y);
		if (absoluteX < deadZone.x) {
			// Report the joystick as being at the center if it's within the dead zone
			position.x = 0;
		} else if (normalize) {
			// Rescale the output after taking the dead zone into account
			position.x = Mathf.Sign (position.x) * (absoluteX - deadZone.x) / (1 - deadZone.x);
		}
		if (absoluteY < deadZone.y) {
			// Report the joystick as being at the center if it's within the dead zone
			position.y = 0; 
		} else if (normalize) {
			// Rescale the output after taking the dead zone into account
			position.y = Mathf.Sign (position.y) * (absoluteY - deadZone.y) / (1 - deadZone.y);
		}
	}
	/// <summary>
	/// Returns a Swipe value as an int; after one swipe is reported it returns 0 until
	/// ResetJoystick clears the latch.
	/// </summary>
	public int getSwipe(){
		if (swipeFlag == 1) {
			return 0;
		}
		int sw = 0;
		if (position.x == 0 && position.y == 0) {
			return 0;
		}
		// The larger axis wins; on a tie the vertical axis is used.
		if (Mathf.Abs (position.x) > Mathf.Abs (position.y)) {
			// Movement must exceed minSwipeLen, by default 5% of the screen, to count.
			if (Mathf.Abs (position.x) > minSwipeLen) {
				if (position.x > 0) {
					sw = (int)Swipe.RIGHT;
				} else {
					sw = (int)Swipe.LEFT;
				}
			}
		}
		else {
			if (Mathf.Abs (position.y) > minSwipeLen) {
				if (position.y > 0) {
					sw = (int)Swipe.UP;
				} else {
					sw = (int)Swipe.DOWN;
				}
			}
		}
		if (sw != 0) {
			swipeFlag = 1;
			return sw;
		}
		return sw;
	}
	
}
