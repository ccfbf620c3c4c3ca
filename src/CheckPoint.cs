using UnityEngine;

using Malee.Hive.Components;

/// <summary>
/// Interaction zone that triggers a checkpoint save.
/// </summary>
public class CheckPoint : SpawnPoint
{
  #region SerializeFields

  /// <summary>
  /// Disabled aesthetic object.
  /// </summary>
  [SerializeField]
  private GameObject disabledObject;
  
  /// <summary>
  /// Enabled aesthetic object.
  /// </summary>
  [SerializeField]
  private GameObject enabledObject;

  #endregion

  /// <summary>
  /// Starting coins retained from last checkpoint.
  /// </summary>
  private int goldenMos;

  #region Properties

  /// <summary>
  /// Indicates this checkpoint is open and can be triggered.
  /// </summary>
  public bool IsOpen
  {
    get; private set;
  }
  
  /// <summary>
  /// Indicates this checkpoint has triggered off and is already saved.
  /// </summary>
  public bool IsEnabled
  {
    get { return BoxCollider.enabled; }
  }
  
  /// <summary>
  /// Gets the coins at checkpoint.
  /// </summary>
  public int GoldenMos
  {
    get { return goldenMos; }
  }

  /// <summary>
  /// Gets the index of the level this checkpoint belongs to.
  /// </summary>
  public int Index
  {
    get { return LevelObject.GetLevelForObject(this).index; }
  }

  #endregion

  /// <summary>
  /// Configures the checkpoint for a specified level.
  /// </summary>
  /// <param name="isSpawn">If set to <c>true</c> is spawn.</param>
  /// <param name="levelIndex">Level index.</param>
  /// <param name="difficulty">Current difficulty setting.</param>
  public void Initialize(bool isSpawn, int levelIndex, Difficulty difficulty)
  {
    // if is the origin index
    // open if we're not in nightmare
    if(levelIndex == 0)
    {
      // Level 0 stays closed on Nightmare; a spawn checkpoint still becomes the session checkpoint
      // even when closed.
      SetOpen(difficulty != Difficulty.Nightmare, isSpawn);
    }
    // if is the last level it is always open
    else if(levelIndex == WorldObject.Instance.LevelCount - 1)
    {
      // The last level passes isSpawn as false, so it is never made the session checkpoint here
      // and its collider stays enabled.
      SetOpen(true, false);
    }
    // if is hard open every other
    else if(difficulty == Difficulty.Hard)
    {
      // On Hard only even-indexed levels open: 2 and 4 open, 1 and 3 closed. Index 0 and the last
      // level are handled above.
      SetOpen(levelIndex % 2 == 0, isSpawn);
    }
    // if nightmare, open never
    else if(difficulty == Difficulty.Nightmare)
    {
      SetOpen(false, isSpawn);
    }
    // otherwise set open
    else 
    {
      SetOpen(true, isSpawn);
    }
  }

  /// <summary>
  /// Collision Event
  /// </summary>
  /// <param name="player">Player.</param>
  public override void Trigger(Player player)
  {
    // The base disables the collider and records this object in session data, so the checkpoint
    // fires once until Restore.
    base.Trigger(player);
    
    SocialNetworkUtil.PostScore(TorravioData.User.goldenMos.TotalSaved);
    WorldObject.Instance.OnLevelCheckpoint(LevelObject.GetLevelForObject(this));
    
    // move brothers into position
    for(int i = 0, length = Mathf.Min(6, GameSession.Data.collectedBros.Count); i < length; i++)
    {
      // At most six bros are placed, one unit apart starting five units right of the spawn point,
      // 1.1 up: i=0 at +5, i=5 at +10.
      Bro bro = GameSession.Data.collectedBros[i];
      bro.transform.SetParent(transform, false);
      bro.transform.position = GetSpawnPoint() + Vector3.right * (5+i) + Vector3.up * 1.1f;
      bro.PlayHappy(Random.Range(0f, 2f));
    }
    
    // The list is cleared only after the first six are reparented; any bros beyond six are never
    // moved here.
    GameSession.Data.ClearBros();
  }
  
  /// <summary>
  /// Saves the checkpoint and the starting state at this point including the golden mos.
  /// </summary>
  public void Save()
  {
    GameSession.SetCheckpoint(this);
    GameSession.Data.ClearObjects();
    // Restore hands this value to the session coin count, so restoring to this checkpoint after
    // Save starts coins at 0.
    goldenMos = 0;
  }

  /// <summary>
  /// Restores the checkpoint's programatic state.
  /// </summary>
  public override bool Restore()
  {
    // Only the current checkpoint keeps its collider off on restore and returns false. Every other
    // checkpoint falls through to the base, which re-enables it and returns true.
    if(GameSession.checkpoint == this)
    {
      BoxCollider.enabled = false;
      GameSession.User.goldenMos.SetSession(goldenMos);
      return false;
    }
    
    return base.Restore();
  }

  #region Private

  /// <summary>
  /// Sets the open state.
  /// </summary>
  /// <param name="isOpen">If set to <c>true</c> is open.</param>
  private void SetOpen(bool isOpen, bool isSpawn)
  {
    IsOpen = isOpen;
    // A spawn checkpoint's collider is always off and it becomes the session checkpoint whatever
    // isOpen is. Otherwise the collider mirrors isOpen, so a closed checkpoint cannot trigger.
    if(!isSpawn) BoxCollider.enabled = isOpen;
    else
    {
      BoxCollider.enabled = false;
      GameSession.SetCheckpoint(this);
    }
    // Both visual objects are optional; a null one is skipped.
    if(disabledObject) disabledObject.SetActive(!isOpen);
    if(enabledObject) enabledObject.SetActive(isOpen);
  }

  #endregion
}
