/*
 * Shared PlayerPrefs key names for the current score and the best score, written by GameController
 * and read by GameOverPanel.
 */
using UnityEngine;

public static class PrefKey
{
    public static readonly string SCORE_KEY = "SCORE_KEY";
    public static readonly string BEST_SCORE_KEY = "BEST_SCORE_KEY";
}
