/*
 * Reads the last score and the best score that GameController saved in PlayerPrefs, once when the
 * panel starts, and shows 0 for any missing key.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanel : MonoBehaviour
{
    public Text _scoreText;
    public Text _bestScoreText;

    void Start()
    {
        int score = PlayerPrefs.GetInt(PrefKey.SCORE_KEY, 0);
        int bestScore = PlayerPrefs.GetInt(PrefKey.BEST_SCORE_KEY, 0);
        _scoreText.text = score.ToString();
        _bestScoreText.text = bestScore.ToString();
    }

}
