/*
 * Once ApplicationUtil initialization completes, a left click sends a player-death analytics event
 * at the mouse's screen position. A right click sends a powerup-purchase event with the configured
 * powerup type and checkpoint. Both events use the configured world and difficulty, and input is
 * ignored before initialization.
 */
using UnityEngine;

public class ParseHeatMap : MonoBehaviour {
	public WorldDefinition world;
	public Difficulty difficulty;
	public PowerupType powerupType;
	public int checkpoint;

	private bool ready;

	private void Awake() {
		ready = false;
		ApplicationUtil.Initialize(OnInit);
	}

	private void OnInit() {
		ready = true;
	}

	private void Update() {
		if(ready) {
			HandleInput();
		}
	}

	private void HandleInput() {
		if(Input.GetMouseButtonDown(0)) {
			Vector2 screenPoint = Input.mousePosition;
			ParseUtility.Analytics.HandlePlayerDeath(screenPoint, world.displayName, difficulty);
		} else if(Input.GetMouseButtonDown(1)) {
			ParseUtility.Analytics.HandlePowerupPurchased(powerupType, checkpoint, world.displayName, difficulty);
		}
	}
}
