/*
 * Row view holding one leaderboard entry's parts; LeaderboardScreen fills its texts, trophy
 * sprite, padding and background color.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighScoreItem : Malee.Hive.UI.UIObject {

	public Sprite[] trophySprites;
	public Image trophy;
	public Text nameId;
	public Text goldenMos;
	public HorizontalLayoutGroup prefix;
	public Image background;
	public Color userColor = Color.white;
	public Color defaultColor = Color.white;
}
