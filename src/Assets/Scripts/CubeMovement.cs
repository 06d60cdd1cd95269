/*
 * Makes a released tile fall away. Move adds a gravity-free Rigidbody with a random backward
 * velocity and a random spin. FixedUpdate keeps speeding the tile backward and turning it. The
 * object is destroyed once it is more than 10 units behind its starting z, or when it touches a
 * "Background" collider.
 */
using UnityEngine;

public class CubeMovement : MonoBehaviour
{
    private Rigidbody rb;
    private float initZ;
    private Vector3 rotateSpeed;
    private void FixedUpdate()
    {
        rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Backward speed grows by 1 to 5 units per second each second, so tiles drift off at
            // different rates.
            rb.velocity += Vector3.back * Random.Range(1, 5f) * Time.fixedDeltaTime;
            transform.Rotate(rotateSpeed * Time.fixedDeltaTime);
        }
        if (transform.position.z < initZ - 10 )
        {
            Destroy(gameObject);
        }
    }

    public void Move()
    {
        rotateSpeed = new Vector3(Random.Range(0f, 180f), Random.Range(0f, 180f), Random.Range(0f, 180f));
        initZ = transform.position.z;
        rb = gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.velocity = Vector3.back * Random.Range(1, 5f);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.tag == "Background")
        {
            Destroy(gameObject);
        }
    }
}
