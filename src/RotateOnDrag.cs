/*
 * Spins an object about its up axis, easing its spin toward TargetSpinSpeed when idle. A touch
 * that starts on the object's own collider takes over and drags it around. On release the finger's
 * last speed is left in CurrentSpinSpeed, so with AllowAutoSpin on the object carries on and
 * settles back to the target speed.
 */
using UnityEngine;

public class RotateOnDrag : MonoBehaviour
{

    public bool AllowAutoSpin = true;
    public bool AllowUserDragging = true;
    public Vector3 TargetSpinSpeed = new Vector3(0f, -10f, 0f);
    public Vector3 CurrentSpinSpeed;
    private bool _userControlled = false;
    private float lerpSpeed = 1.5f;
    private float _dragMultiplier;
    private Transform _cachedTransform;
    private Ray _ray;
    Vector3 lastMousePosition;
    Camera _mainCam;

    // Use this for initialization
    void Start ()
    {
        _mainCam = Camera.main;
	    CurrentSpinSpeed = new Vector3();
        // Sets degrees per pixel from the screen width, so a drag across the whole screen turns
        // 1024 degrees on any device, for example 0.5 per pixel at 2048 pixels wide.
        _dragMultiplier = 1.0f * (1024.0f/Screen.width);

	}

    // Update is called once per frame
    void Update ()
    {
        if(!_userControlled && AllowAutoSpin)
        {
            // Each frame closes a fraction deltaTime × 1.5 of the remaining gap, about 2.5% at 60
            // fps.
            CurrentSpinSpeed = Vector3.Lerp(CurrentSpinSpeed, TargetSpinSpeed, Time.deltaTime * lerpSpeed);
            transform.Rotate(Vector3.up, (CurrentSpinSpeed.y * Time.deltaTime));
        }

	    if (Input.touchCount > 0 && AllowUserDragging)
	    {
            // Only the most recent touch is read.
            var theTouch = Input.touches[Input.touchCount - 1];
            switch (theTouch.phase)
            {
                case TouchPhase.Began:
                    _ray = _mainCam.ScreenPointToRay(theTouch.position);
                    RaycastHit hitResult;
                    var rayHit = Physics.Raycast(_ray.origin, _ray.direction, out hitResult);
                    // Only a touch that begins on this object's collider starts a drag.
                    if(rayHit && hitResult.collider.gameObject == gameObject)
                    {
                        CurrentSpinSpeed = Vector3.zero;
                        _userControlled = true;

                    }

                    break;

                case TouchPhase.Moved:
                    // Get movement of the finger since last frame
                    if (_userControlled)
                    {
                        transform.rotation *= Quaternion.AngleAxis(-theTouch.deltaPosition.x * _dragMultiplier, Vector3.up);
                        // Stores the finger's speed in pixels per second as the spin: 10 pixels in
                        // 0.02 s gives -500, which the idle branch then uses as degrees per
                        // second.
                        CurrentSpinSpeed = new Vector3(0, -(theTouch.deltaPosition.x / Time.deltaTime), 0);
                    }
                    break;

                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    // Ending or cancelling the touch hands control back to the auto spin.
                    _userControlled = false;
                    break;

            }
        }
    }
}
