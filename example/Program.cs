// The console host: builds the game's scene through the Unity stand-in in stubs/ and plays it on typed taps.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static GameController Controller;
    public static PlayerMovement Player;

    public static void Main()
    {
        Console.WriteLine("Taps a line: l left, r right, n restart, w wait.");
        Start();
        // Start only queues scene 0, so this first Play runs the steps that build it and, with no
        // taps, prints the opening screen.
        Console.Write(Play(""));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Play(line));
        }
    }

    public static void Start()
    {
        Screen.width = 1080;
        Screen.height = 1920;
        // BuildScene is registered as scene 0, so every LoadScene(0), Start's own included, clears
        // the engine's objects and builds the scene again at the next step.
        SceneManager.scenesInBuild[0] = BuildScene;
        SceneManager.LoadScene(0);
    }

    // The buttons' taps, then half a second of game time; returns what the screen shows.
    public static string Play(string taps)
    {
        foreach (char tap in taps)
        {
            // A tap reaches the controller only while its panel is shown: l and r while the game
            // panel is active, n only on the game-over panel. Any other character, such as w, just
            // lets time pass.
            if (tap == 'l' && Player._gamePanel.activeSelf)
            {
                Controller.MoveLeftTop();
            }
            if (tap == 'r' && Player._gamePanel.activeSelf)
            {
                Controller.MoveRightTop();
            }
            if (tap == 'n' && Player._gameOverPanel.activeSelf)
            {
                Controller.RestartGame();
            }
        }
        // 25 steps of 0.02 s fixed time make the half second of each call.
        for (int i = 0; i < 25; i++)
        {
            Engine.Step();
        }
        return Show();
    }

    private static void BuildScene()
    {
        Controller = new GameObject("GameController").AddComponent<GameController>();
        Player = Box("Player", new Vector3(0, 0, -100), 1, 45).AddComponent<PlayerMovement>();
        Player.gameObject.AddComponent<Rigidbody>();

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 10, -8);
        camera.transform.rotation = Quaternion.Euler(45, 0, 0);
        camera.AddComponent<Camera>();
        camera.AddComponent<FollowPlayer>()._player = Player.transform;

        Controller._player = Player.transform;
        Controller._ground = Box("Ground", new Vector3(0, -0.5f, 0), 200, 0);
        Box("Background", new Vector3(0, -3, 0), 1000, 0).tag = "Background";
        Controller._groundMap = new GameObject("GroundMap");
        var prefabs = new GameObject("Prefabs");
        // The prefabs sit under an inactive parent, so they take no part in collisions or
        // messages. Each Instantiate copy keeps activeSelf true and drops the parent, so the
        // copies are live.
        prefabs.SetActive(false);
        for (int i = 0; i < 2; i++)
        {
            Controller._cubePrefab[i] = Box("Cube", new Vector3(), 1, 45);
            Controller._wallPrefab[i] = Box("Wall", new Vector3(), 1, 45);
            Controller._cubePrefab[i].transform.parent = Controller._wallPrefab[i].transform.parent = prefabs.transform;
        }

        Player._gamePanel = new GameObject("GamePanel");
        Controller._scoreText = Label(Player._gamePanel);
        Player._gameOverPanel = new GameObject("GameOverPanel");
        Player._gameOverPanel.SetActive(false);
        // The game-over panel starts hidden; its two labels hold the last score and the best score
        // that Show prints.
        GameOverPanel panel = Player._gameOverPanel.AddComponent<GameOverPanel>();
        panel._scoreText = Label(Player._gameOverPanel);
        panel._bestScoreText = Label(Player._gameOverPanel);
    }

    // A box of that width and height 1, turned about y.
    private static GameObject Box(string name, Vector3 position, float width, float turn)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.transform.localScale = new Vector3(width, 1, width);
        box.transform.rotation = Quaternion.Euler(0, turn, 0);
        box.AddComponent<Collider>();
        box.AddComponent<MeshRenderer>();
        return box;
    }

    private static Text Label(GameObject panel)
    {
        var label = new GameObject("Text");
        label.transform.parent = panel.transform;
        Text text = label.AddComponent<Text>();
        text.text = "0";
        return text;
    }

    // The score, the rows from the player's to four ahead (forward up) and the game-over panel's scores.
    // Tiles that fall away are no longer shown.
    private static string Show()
    {
        // Tiles are the objects named in three underscore parts, row_column_kind such as 3_4_cube;
        // those carrying a CubeMovement are left out.
        GameObject[] tiles = Engine.Objects.Where(o => o.name.Split('_').Length == 3 && o.GetComponent<CubeMovement>() == null).ToArray();
        Vector3 p = Player.transform.position;
        // The tile under the player is the one nearest in z, with ties broken by the nearest in x.
        GameObject under = tiles.OrderBy(t => Math.Abs(t.transform.position.z - p.z)).ThenBy(t => Math.Abs(t.transform.position.x - p.x)).First();
        // The player counts as standing only above height 0 and within half the tile's width of
        // its centre in z; otherwise no P is drawn.
        bool standing = p.y > 0 && Math.Abs(under.transform.position.z - p.z) < under.transform.localScale.x / 2;
        int row = Row(under);
        var screen = new StringBuilder("score " + Controller._scoreText.text + "\n");
        // Rows are printed from four ahead down to the player's own, so forward is up.
        for (int r = row + 4; r >= row; r--)
        {
            char[] line = new string(' ', 17).ToCharArray();
            foreach (GameObject tile in tiles.Where(t => Row(t) == r))
            {
                // Inactive or unrendered tiles print as blanks, walls as #, all others as o.
                char shown = !tile.activeSelf || !tile.GetComponent<MeshRenderer>().enabled ? ' ' : tile.tag == "Wall" ? '#' : 'o';
                // Each tile goes at column 2*c+1 minus the row's parity, so rows interleave:
                // 3_4_cube lands at 2*4+1-1 = 8 and 4_3_cube at 2*3+1-0 = 7. The tile under a
                // standing player shows P in place of its own mark.
                line[2 * int.Parse(tile.name.Split('_')[1]) + 1 - r % 2] = tile == under && standing ? 'P' : shown;
            }
            screen.AppendLine(new string(line).TrimEnd());
        }
        if (Player._gameOverPanel.activeSelf)
        {
            GameOverPanel panel = Player._gameOverPanel.GetComponent<GameOverPanel>();
            screen.AppendLine("game over: score " + panel._scoreText.text + ", best " + panel._bestScoreText.text);
        }
        return screen.ToString();
    }

    private static int Row(GameObject tile) => int.Parse(tile.name.Split('_')[0]);
}
