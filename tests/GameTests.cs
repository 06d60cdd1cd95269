using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each test builds the scene with the console host's own code and plays it through the stand-in's time.
public class GameTests : IDisposable
{
    public GameTests()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        NewGame();
    }

    public void Dispose() => File.Delete(PlayerPrefs.path);

    private static void NewGame()
    {
        Program.Start();
        // Start only queues the scene; this half second of steps builds it and lets the player
        // settle before the first check.
        Program.Play("");
    }

    private static string Score => Program.Controller._scoreText.text;
    /// <summary>
    /// Matches names that begin with the row number and an underscore, so row 1 does not also match
    /// row 10's names.
    /// </summary>
    private static GameObject[] Row(int row) => Engine.Objects.Where(o => o.name.StartsWith(row + "_")).ToArray();
    private static GameObject Tile(string name) => Engine.Objects.Single(o => o.name == name);

    // The player stands on the tile: over its centre, resting on its top.
    private static void AssertOn(string tileName)
    {
        Transform tile = Tile(tileName).transform, player = Program.Player.transform;
        Vector3 offset = player.position - tile.position;
        // Within 0.1 of the tile's centre, with the x and z distances counted together.
        Assert.InRange(Math.Abs(offset.x) + Math.Abs(offset.z), 0, 0.1f);
        // The height gap beyond both half-heights: for two unit boxes the player's centre must be
        // 0.999 to 1.05 above the tile's.
        Assert.InRange(offset.y - (tile.localScale.y + player.localScale.y) / 2, -0.001f, 0.05f);
    }

    private static void AssertGameOver(string score, string best)
    {
        Assert.False(Program.Player._gamePanel.activeSelf);
        GameOverPanel panel = Program.Player._gameOverPanel.GetComponent<GameOverPanel>();
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal((score, best), (panel._scoreText.text, panel._bestScoreText.text));
    }

    [Fact]
    public void StartLaysRowsAndRestsThePlayerOnTheMiddleCubeOfRowThree()
    {
        Assert.Equal(25, Enumerable.Range(0, 30).Count(row => Row(row).Length > 0));
        AssertOn("3_4_cube");
        Assert.False(Program.Controller._ground.activeSelf);
        Assert.Equal("0", Score);
        Assert.All(Engine.Objects.Where(o => o.tag == "Obstacle"), o => Assert.False(o.GetComponent<MeshRenderer>().enabled));
    }

    [Fact]
    public void RollsForwardLeftAndRightLandOnTheNextRowAndScore()
    {
        Program.Play("l");
        AssertOn("4_3_cube");
        Assert.Equal("1", Score);
        Program.Play("r");
        AssertOn("5_4_cube");
        Assert.Equal("2", Score);
        Assert.NotEmpty(Row(26));
    }

    [Fact]
    public void TapWhileRollingIsIgnored()
    {
        // Both taps reach the controller before any step, so the second comes as the first roll
        // begins and must not count.
        Program.Play("lr");
        AssertOn("4_3_cube");
        Program.Play("rl");
        AssertOn("5_4_cube");
        Assert.Equal("2", Score);
    }

    [Fact]
    public void WallsStopARollOnEitherSideWithNoPoint()
    {
        foreach (string side in new[] { "l", "r" })
        {
            NewGame();
            for (int i = 0; i < 5; i++)
            {
                Program.Play(side);
            }
            // Five taps give four points: one of the rolls is stopped by a wall.
            AssertOn(side == "l" ? "7_2_cube" : "7_6_cube");
            Assert.Equal("4", Score);
        }
    }

    [Fact]
    public void BackRowFallsAwayAfterTheFirstRoll()
    {
        Program.Play("l");
        GameObject[] row = Row(0);
        float z = row[0].transform.position.z;
        // Four waits are two seconds of game time; the eight below are four more.
        for (int i = 0; i < 4; i++)
        {
            Program.Play("w");
        }
        Assert.All(row, tile => Assert.True(tile.transform.position.z < z));
        for (int i = 0; i < 8; i++)
        {
            Program.Play("w");
        }
        Assert.Empty(Row(0));
    }

    [Fact]
    public void RunningAheadDropsTheBackRowAtOnce()
    {
        Program.Play("l");
        Program.Play("r");
        Program.Play("l");
        // Three rolls put the player on row 6; row 0's tiles then carry CubeMovement, while row
        // 1's do not yet.
        Assert.All(Row(0), tile => Assert.NotNull(tile.GetComponent<CubeMovement>()));
        Assert.All(Row(1), tile => Assert.Null(tile.GetComponent<CubeMovement>()));
    }

    [Fact]
    public void RollingOntoAnObstacleEndsTheGame()
    {
        Tile("4_3_cube").tag = "Obstacle";
        Program.Play("l");
        AssertGameOver("1", "1");
    }

    [Fact]
    public void StandingStillUntilTheRowsFallAwayEndsTheGame()
    {
        Program.Play("l");
        // At most 40 half-second waits, twenty seconds, stopping once the game panel hides.
        for (int i = 0; i < 40 && Program.Player._gamePanel.activeSelf; i++)
        {
            Program.Play("w");
        }
        AssertGameOver("1", "1");
        Assert.True(Program.Player.transform.position.y < -1);
    }

    [Fact]
    public void GameOverPanelShowsScoreAndBestAndTheBestOutlivesARestart()
    {
        Program.Play("l");
        Tile("5_4_cube").tag = "Obstacle";
        Program.Play("r");
        AssertGameOver("2", "2");
        // n acts only while the game-over panel is shown. The restart puts the player back on row
        // 3 with score 0, but the best score, 2, stays in the prefs file.
        Program.Play("n");
        Assert.Equal("0", Score);
        AssertOn("3_4_cube");
        Tile("4_4_cube").tag = "Obstacle";
        Program.Play("r");
        AssertGameOver("1", "2");
    }

    [Fact]
    public void CameraFollowsThePlayerForwardAtItsHeightAndX()
    {
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position, player = Program.Player.transform.position;
        Assert.Equal(-8, start.z, 3);
        Assert.Equal(10, start.y + player.y, 3);
        Program.Play("l");
        Program.Play("r");
        Assert.Equal((start.x, start.y), (camera.position.x, camera.position.y));
        Assert.Equal(Program.Player.transform.position.z - player.z, camera.position.z - start.z, 3);
    }

    [Fact]
    public void RollsBackLandOnTheRowBehind()
    {
        Program.Play("l");
        // Play has no tap for rolling back, so these call the player's moves directly, and a wait
        // lets each roll finish.
        Program.Player.MoveRightBottom();
        Program.Play("w");
        AssertOn("3_4_cube");
        Program.Player.MoveLeftBottom();
        Program.Play("w");
        AssertOn("2_3_cube");
    }

    [Fact]
    public void LoggerReachesDebugOutput()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Logger.D("d");
        Logger.W("w");
        Logger.E("e");
        // Debug writes through Console, whose output this test swaps, and marks warnings and
        // errors; line ends become bars for the comparison.
        Assert.Equal("d|warning: w|error: e|", output.ToString().Replace(Environment.NewLine, "|"));
    }
}
