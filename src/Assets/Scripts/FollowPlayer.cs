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
        Vector3 back = _player.position + relativeDistance;
        back.x = transform.position.x;
        back.y = relativeDistance.y;
        transform.position = back;
    }
}
