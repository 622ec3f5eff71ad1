/*
 * Turns the object about one of its local axes at spinSpeed degrees per second, reversed when
 * backwards is set.
 */
using UnityEngine;

public class Spin : MonoBehaviour {

    public enum DIRECTION : int {
        X, Y, Z
    }

    public DIRECTION spinDirection = DIRECTION.X;
    public bool backwards = false;

    public float spinSpeed = 50.0f;

	void Start () {

	}
	void Update () {
        switch (spinDirection) {
            case DIRECTION.X:
                // At 50 degrees per second and 60 fps, each frame adds about 0.83 degrees. A
                // negative angle comes back from eulerAngles as its 0 to 360 equivalent, so -1
                // becomes 359, which is the same turn.
                transform.Rotate(Quaternion.Euler(Time.deltaTime * spinSpeed * (backwards ? -1 : 1), 0, 0).eulerAngles);
                break;
            case DIRECTION.Y:
                transform.Rotate(Quaternion.Euler(0, Time.deltaTime * spinSpeed * (backwards ? -1 : 1), 0).eulerAngles);
                break;
            case DIRECTION.Z:
                transform.Rotate(Quaternion.Euler(0, 0, Time.deltaTime * spinSpeed * (backwards ? -1 : 1)).eulerAngles);
                break;
        }
	}
}
