/*
 * Follows _player in z at the offset measured in Start, keeps its own x, and fixes y at the
 * starting offset's y. It runs in LateUpdate, after the player has moved.
 */
using UnityEngine;
public class FollowPlayer : MonoBehaviour
{
    public Transform _player;

    private Vector3 relativeDistance;

    private void Start()
    {
        relativeDistance = transform.position - _player.position;
    }

    private void LateUpdate()
    {
        Vector3 position = _player.position + relativeDistance;
        position.x = transform.position.x;
        position.y = relativeDistance.y;
        transform.position = position;
    }
}
