/*
 * Rolls the player cube one step at a time. A Move method picks a pivot on the cube's lower edge
 * and a horizontal diagonal axis. FixedUpdate then turns the cube around that pivot at 360 degrees
 * per second until 90 degrees are done, and snaps it to the x, z and rotation of the tile it is
 * touching. Collisions keep track of that tile, and a "Background" or "Obstacle" hit ends the
 * game. Falling below y = -1 also ends it, swapping the game panel for the game-over panel.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public GameObject _gamePanel;
    public GameObject _gameOverPanel;
    private bool isRotating;
    private readonly float rotateSpeed = 360f;
    private readonly float maxRotateAngle = 90f;
    private float currentRotateAngle;
    private Direction direction;
    private Vector3 point;
    private Vector3 axis;

    private Transform currentCubeTransform;
    private enum Direction
    {
        None, LeftTop, RightTop, LeftBottom, RightBottom
    }
    private void FixedUpdate()
    {
        if (isRotating && direction != Direction.None)
        {
            // With a 0.02 s step this is 7.2 degrees, so a roll takes about 13 steps.
            float deltaAngle = rotateSpeed * Time.fixedDeltaTime;
            currentRotateAngle += deltaAngle;
            // The last step trims the overshoot so the total comes to 90 degrees. If the sum
            // reaches 93.6, this step turns 3.6 instead of 7.2. The snap below happens before this
            // final partial turn.
            if (currentRotateAngle > maxRotateAngle)
            {
                //旋转完成
                deltaAngle -= currentRotateAngle - maxRotateAngle;

                isRotating = false;
                direction = Direction.None;
                currentRotateAngle = 0;
                // Snaps only while a tile is being touched. x and z come from the tile, y is kept,
                // and the rotation is copied from the tile.
                if (currentCubeTransform != null)
                {
                    Vector3 pos = transform.position;
                    pos.x = currentCubeTransform.position.x;
                    pos.z = currentCubeTransform.position.z;
                    transform.position = pos;
                    transform.rotation = currentCubeTransform.rotation;
                }
            }
            transform.RotateAround(point, axis, deltaAngle);
        }

        // Checked on every step, whether rolling or not. A cube below y = -1 has fallen off the
        // board.
        if (transform.position.y < -1)
        {
            GameOver();
        } 
    }
    public void MoveLeftTop()
    {
        // A call during a roll is ignored, so the pivot and axis stay fixed for the current turn.
        if (isRotating)
        {
            return;
        }
        point = new Vector3();
        // The pivot is half a diagonal (side·√2/2) to the left, at the cube's bottom face and at
        // the same z.
        point.x = transform.position.x - 0.5f * transform.localScale.x * Mathf.Pow(2, 0.5f);
        point.y = transform.position.y - 0.5f * transform.localScale.y;
        point.z = transform.position.z;
        // RotateAround uses only the axis direction, so this is the horizontal diagonal between +x
        // and +z.
        axis = new Vector3(45, 0, 45);
        isRotating = true;
        direction = Direction.LeftTop;
    }

    public bool IsRotating()
    {
        return isRotating;
    }
    public void MoveRightTop()
    {
        if (isRotating)
        {
            return;
        }
        point = new Vector3();
        point.x = transform.position.x + 0.5f * transform.localScale.x * Mathf.Pow(2, 0.5f);
        point.y = transform.position.y - 0.5f * transform.localScale.y;
        point.z = transform.position.z;
        axis = new Vector3(45, 0, -45);
        isRotating = true;
        direction = Direction.RightTop;
    }
    public void MoveLeftBottom()
    {
        if (isRotating)
        {
            return;
        }
        point = new Vector3();
        point.x = transform.position.x - 0.5f * transform.localScale.x * Mathf.Pow(2, 0.5f);
        point.y = transform.position.y - 0.5f * transform.localScale.y;
        point.z = transform.position.z;
        axis = new Vector3(-45, 0, 45);
        isRotating = true;
        direction = Direction.LeftTop;
    }
    public void MoveRightBottom()
    {
        if (isRotating)
        {
            return;
        }
        point = new Vector3();
        point.x = transform.position.x + 0.5f * transform.localScale.x * Mathf.Pow(2, 0.5f);
        point.y = transform.position.y - 0.5f * transform.localScale.y;
        point.z = transform.position.z;
        axis = new Vector3(-45, 0, -45);
        isRotating = true;
        direction = Direction.RightTop;
    }

    private void OnCollisionEnter(Collision collision)
    {
        string tag = collision.collider.tag;
        // A hit on Background or Obstacle hides the object that was hit and ends the game.
        if (tag == "Background" || tag == "Obstacle")
        {
            collision.gameObject.SetActive(false);
            currentCubeTransform = null;
            GameOver();
        }
        if (tag == "Cube")
        {
            // Remembers the touched tile for the snap at the end of a roll.
            currentCubeTransform = collision.transform;
        }
    }
    private void OnCollisionExit(Collision collision)
    {
        // Any contact ending clears the tile, even if another tile is still in contact.
        currentCubeTransform = null;
    }
    private void GameOver()
    {
        _gamePanel.SetActive(false);
        _gameOverPanel.SetActive(true);
    }
}
