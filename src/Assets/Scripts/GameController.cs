/*
 * Builds the staircase board and scrolls it. Start raycasts the four screen corners against scene
 * colliders to find LT, LB, RT and RB, sizes the tiles from them, lays out the rows and puts the
 * player on row 3. Each accepted MoveLeftTop or MoveRightTop call advances the player's row, adds
 * a point, adds a row ahead, and drops the oldest row when the player is more than 5 rows past it.
 * After the first move request, FixedUpdate also drops rows on a timer that shortens a little each
 * time. Scores are stored in PlayerPrefs for the game-over panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public Transform _player;
    public GameObject[] _cubePrefab = new GameObject[2];
    public GameObject[] _wallPrefab = new GameObject[2];
    public GameObject _groundMap;
    public GameObject _ground;
    public Text _scoreText;
    private readonly int wallLRCount = 1;//左右墙体厚度
    private readonly int horizontalCount = 6;//横向6格cube
    private readonly int verticalCount = 20;//初始化时铺的行数(纵半格cube)

    private Vector3 LT;
    private Vector3 LB;
    private Vector3 RT;
    private Vector3 RB;

    private float cubeMinX;
    private float cubeMaxX;
    private float cubeDiagonalLength;
    private float cubeLength;
    private Vector3 playerLocalScale;
    private Vector3 cubeLocalScale;
    private Vector3 wallLocalScale;

    /// <summary>
    /// Holds one GameObject[] per live row, in creation order, with the oldest undropped row at
    /// index 0. List positions shift down on each DeleteOneRow, while currentCreateRow and
    /// currentDeleteRow keep counting absolute rows.
    /// </summary>
    private ArrayList rows = new ArrayList();
    private int currentCreateRow;
    private int currentPlayerRow;
    private int currentDeleteRow;
    /// <summary>
    /// Seconds between timed drops, reduced by 0.001 after each drop: 2.0, then 1.999, then 1.998,
    /// and so on.
    /// </summary>
    private float deltaDeleteTime = 2f;
    private bool isGameStarted;
    private float deleteTime;

    private int mScore;
    private int mBestScore;
    private void Start()
    {
        mScore = 0;
        mBestScore = PlayerPrefs.GetInt(PrefKey.BEST_SCORE_KEY, 0);
        GetLRTB();
        SetCubeLength();
        SetGroundMap();
        SetPlayer();
        _ground.SetActive(false);
    }
    private void FixedUpdate()
    {
        if (isGameStarted)
        {
            deleteTime += Time.fixedDeltaTime;
            if (deleteTime > deltaDeleteTime)
            {
                DeleteOneRow();
                deleteTime = 0f;
                deltaDeleteTime -= 0.001f;
            }
        }
    }
    private void Update()
    {
    }
    /// <summary>
    /// 获取屏幕LT LB RT RB位置
    /// </summary>
    private void GetLRTB()
    {
        float w = Screen.width;
        float h = Screen.height;

        // ScreenPointToRay takes pixel coordinates with the origin at the bottom left, so (0, h)
        // is the top-left corner. A ray that hits nothing within 100 units leaves its corner at
        // the zero vector.
        Vector3 screenPoint = new Vector3(0f, h, 0f);
        Ray ray = Camera.main.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out RaycastHit hit, 100f))
        {
            LT = hit.point;
        }
        screenPoint = new Vector3(0, 0, 0);
        ray = Camera.main.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out hit, 100f))
        {
            LB = hit.point;
        }
        screenPoint = new Vector3(w, h, 0);
        ray = Camera.main.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out hit, 100f))
        {
            RT = hit.point;
        }
        screenPoint = new Vector3(w, 0, 0);
        ray = Camera.main.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out hit, 100f))
        {
            RB = hit.point;
        }
    }

    private void SetCubeLength()
    {
        // The tile diagonal is the smaller of the width over 6 and twice the depth over 20,
        // because rows step by half a diagonal in z. For a width of 12 and a depth of 15 this
        // gives min(2, 1.5) = 1.5.
        cubeDiagonalLength = Mathf.Min((RB.x - LB.x) / horizontalCount, 2f * (LT.z - LB.z) / verticalCount);
        // The side of a square is its diagonal times √2/2, so a diagonal of 1.5 gives a side of
        // about 1.06.
        cubeLength = cubeDiagonalLength * Mathf.Pow(2, 0.5f) / 2f;

        playerLocalScale = new Vector3(cubeLength, cubeLength, cubeLength);
        cubeLocalScale = new Vector3(cubeLength, 0.382f * cubeLength, cubeLength);
        wallLocalScale = new Vector3(cubeLength, 1.382f * cubeLength, cubeLength);
    }

    private void SetGroundMap()
    {
        // Creates verticalCount + 5 = 25 rows, so the board reaches beyond the far edge of the
        // view.
        while (currentCreateRow < verticalCount + 5)
        {
            AddOneRow();
        }
    }

    private void SetPlayer()
    {
        // min(3, 0.2 * 20 = 4) gives row 3. This step reads rows, so it must run after
        // SetGroundMap.
        currentPlayerRow = (int)Mathf.Min(3, 0.2f * verticalCount);
        GameObject[] arr = rows[currentPlayerRow] as GameObject[];
        // Row 3 is odd and has 9 elements, so index 4 is the middle tile.
        GameObject gameObj = arr[(int)(0.5f * arr.Length)];
        _player.localScale = playerLocalScale;
        Vector3 playerPos = gameObj.transform.position;
        // Puts the player on top of the tile: half the tile's height plus half the player's height
        // above the tile's centre.
        playerPos.y += 0.5f * (gameObj.transform.localScale.y + playerLocalScale.y);
        _player.position = playerPos;
    }

    private void AddScore(int score)
    {
        mScore += score;
        // The current score is written on every point so the game-over panel can read it. The best
        // score is rewritten only when it is exceeded.
        PlayerPrefs.SetInt(PrefKey.SCORE_KEY, mScore);
        if (mScore > mBestScore)
        {
            mBestScore = mScore;
            PlayerPrefs.SetInt(PrefKey.BEST_SCORE_KEY, mBestScore);
        }
        _scoreText.text = mScore.ToString();
    }
    /// <summary>
    /// 向左上移动
    /// </summary>
    public void MoveLeftTop()
    {
        // A move is accepted only if the player is right of the leftmost cube column and is not
        // mid-roll. isGameStarted is set even when the move is rejected, so the first press starts
        // the drop timer.
        if (_player.position.x > cubeMinX && !_player.GetComponent<PlayerMovement>().IsRotating())
        {
            currentPlayerRow++;
            AddScore(1);
            _player.GetComponent<PlayerMovement>().MoveLeftTop();
            AddOneRow();
            // Once the player is more than 5 rows past the oldest row, that row is dropped at
            // once, on top of the timed drops.
            if (currentPlayerRow - currentDeleteRow > 5)
            {
                DeleteOneRow();
            }
        }
        isGameStarted = true;
    }
    /// <summary>
    /// 向右上移动
    /// </summary>
    public void MoveRightTop()
    {
        if (_player.position.x < cubeMaxX && !_player.GetComponent<PlayerMovement>().IsRotating())
        {
            currentPlayerRow++;
            AddScore(1);
            _player.GetComponent<PlayerMovement>().MoveRightTop();
            AddOneRow();
            if (currentPlayerRow - currentDeleteRow > 5)
            {
                DeleteOneRow();
            }
        }
        isGameStarted = true;
    }

    /// <summary>
    /// 增加一行
    /// </summary>
    private void AddOneRow()
    {
        // Odd rows get 6 + 2·1 + 1 = 9 elements and even rows get 8. Centred on x = 0, this shifts
        // odd rows by half a diagonal and gives the staggered layout.
        int count = currentCreateRow % 2 != 0 ? horizontalCount + wallLRCount * 2 + 1 : horizontalCount + wallLRCount * 2;
        GameObject[] gameObjects = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // Centres the row on x = 0. For count 8 and a diagonal of 1, i = 0 gives -3.5 and i =
            // 7 gives 3.5.
            float x = -(0.5f * count) * cubeDiagonalLength + (0.5f + i) * cubeDiagonalLength;
            GameObject rectGameOb;
            // Two walls go on each side. For count 8, indices 0, 1, 6 and 7 are walls and 2 to 5
            // are cubes. For count 9, indices 0, 1, 7 and 8 are walls.
            if (i <= wallLRCount || i >= count - wallLRCount - 1)
            {
                rectGameOb = currentCreateRow % 2 != 0 ? Instantiate(_wallPrefab[1]) : Instantiate(_wallPrefab[0]);
                rectGameOb.transform.localScale = wallLocalScale;
                rectGameOb.name = currentCreateRow + "_" + i + "_wall";
                rectGameOb.tag = "Wall";
            }
            else
            {
                rectGameOb = currentCreateRow % 2 != 0 ? Instantiate(_cubePrefab[1]) : Instantiate(_cubePrefab[0]);
                rectGameOb.transform.localScale = cubeLocalScale;
                rectGameOb.name = currentCreateRow + "_" + i + "_cube";
                rectGameOb.tag = "Cube";
                // cubeMinX and cubeMaxX start at 0 and only widen, so they end up at the outermost
                // cube x across all rows. For a diagonal of 1, odd rows span -2 to 2, which sets
                // them to -2 and 2.
                if (x < cubeMinX)
                {
                    cubeMinX = x;
                }
                if (x > cubeMaxX)
                {
                    cubeMaxX = x;
                }
            }
            float y = 0.5f * rectGameOb.transform.localScale.y;
            // Each row sits half a diagonal further along +z than the one before, and row 0 starts
            // 5 diagonals past LB.z.
            float z = LB.z + 0.5f * (10 + currentCreateRow) * cubeDiagonalLength;
            rectGameOb.transform.position = new Vector3(x, y, z);
            rectGameOb.transform.parent = _groundMap.transform;

            gameObjects[i] = rectGameOb;

            // From row 11 on, a cube becomes an "Obstacle" when Random.Range(0,10) minus row/50
            // (integer division) is below 1. That is 1 chance in 10 for rows up to 49, 2 in 10
            // from row 50, and every cube from row 450.
            if (currentCreateRow > 10 && rectGameOb.tag == "Cube")
            {
                int rand = Random.Range(0,10) - currentCreateRow/50;
                if (rand < 1)
                {
                    rectGameOb.tag = "Obstacle";
                    // Only the renderer is turned off, so the obstacle still collides and
                    // PlayerMovement recognises it by its tag.
                    rectGameOb.GetComponent<MeshRenderer>().enabled = false;
                }
            }
        }

        rows.Add(gameObjects);
        currentCreateRow++;
    }
    /// <summary>
    /// 删掉一行
    /// </summary>
    private void DeleteOneRow()
    {
        // Each object in the oldest row gets a CubeMovement and is set moving, so it drifts back
        // and destroys itself. The row is then removed from the list.
        GameObject[] arr = rows[0] as GameObject[];
        foreach (GameObject gameObject in arr)
        {
            gameObject.AddComponent<CubeMovement>().Move();
        }
        rows.RemoveAt(0);
        currentDeleteRow++;
    }
    public void RestartGame()
    {
        // Reloading the active scene resets all game state. The best score survives because it is
        // kept in PlayerPrefs.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
