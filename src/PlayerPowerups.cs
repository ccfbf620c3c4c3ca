using System;

using Malee.Hive.Components;

using UnityEngine;

/// <summary>
/// Player powerup system
/// </summary>
public class PlayerPowerups
{
  /// <summary>
  /// The player object that this manages.
  /// </summary>
  private Player player;

  #region Constructor

  /// <summary>
  /// Initializes a new instance of the <see cref="PlayerPowerups"/> class.
  /// </summary>
  public PlayerPowerups(Player player)
  {
    this.player = player;
  }

  #endregion

  #region Properties

  /// <summary>
  /// Gets the current amount of jumps allowed for the player.
  /// </summary>
  /// <value>The allowed jumps.</value>
  public int allowedJumps
  {
    get; private set;
  }

  /// <summary>
  /// Gets the current shield effect, if any.
  /// </summary>
  /// <value>The shield.</value>
  public Shield shield
  {
    get; private set;
  }
  
  /// <summary>
  /// Gets the current magnet effect object, if any.
  /// </summary>
  /// <value>The coin magnet.</value>
  public ParticleSystem magnetTrail
  {
    get; private set;
  }
  
  /// <summary>
  /// Indicates if the player does have a protective shield with hits remaining or is still in the grace period
  /// where the player just hit something and the shield just turned off.
  /// </summary>
  public bool HasProtectiveShield
  {
    // This includes the 0.33 second grace period, so CanAdd refuses a shield just after one turns
    // off.
    get { return shield && shield.CanProtect; }
  }
  
  /// <summary>
  /// Indicates if the player does have a protective shield with hits remaining.
  /// </summary>
  public bool HasProtectiveShieldRaw
  {
    get { return shield && shield.CanProtectRaw; }
  }
  
  /// <summary>
  /// Indicates if the player does have a magnet.
  /// </summary>
  public bool HasMagnet
  {
    // A magnet added with level 0 plays its trail, but HasMagnet stays false.
    get { return this.MagnetStrength > 0; }
  }

  public bool HasTripleJump
  {
    // Two jumps is the baseline set by RemoveTripleJump.
    get { return this.allowedJumps >= 3; }
  }

  /// <summary>
  /// Gets the current magnet strength.
  /// </summary>
  public float MagnetStrength
  {
    get; private set;
  }

  #endregion

  /// <summary>
  /// Resets the state
  /// </summary>
  public void Initialize()
  {
    // Each absent stored powerup goes through its remove path, which only notifies when something
    // was active. allowedJumps starts at 0, so the first call without triple jump sets 2 and
    // notifies.
    if(GameSession.User.powerups.shield.HasValue) AddShield(GameSession.User.powerups.shield.valueInt);
    else RemoveShield();

    if(GameSession.User.powerups.coinMagnet.HasValue) AddCoinMagnet(GameSession.User.powerups.coinMagnet.value);
    else RemoveCoinMagnet();
    
    if(GameSession.User.powerups.tripleJump.HasValue) AddTripleJump();
    else RemoveTripleJump();
  }

  /// <summary>
  /// Determines whether the specified powerup can be added.
  /// </summary>
  /// <returns><c>true</c> if this instance can add the specified state; otherwise, <c>false</c>.</returns>
  /// <param name="type">Type.</param>
  public bool CanAdd(PowerupType type)
  {
    switch(type)
    {
      case PowerupType.Shield: return !HasProtectiveShield;
      case PowerupType.CoinMagnet: return !HasMagnet;
      case PowerupType.TripleJump: return !HasTripleJump;
    }
    // Unknown types can never be added.
    return false;
  }

  /// <summary>
  /// Adds the specified powerup with the specified level.
  /// </summary>
  /// <param name="type">Type.</param>
  /// <param name="level">Level.</param>
  public void Add(PowerupType type, float level)
  {
    switch(type)
    {
      // Convert.ToInt32 rounds half to even: 2.5 gives 2, 3.5 gives 4.
      case PowerupType.Shield: AddShield(Convert.ToInt32(level)); break;
      case PowerupType.CoinMagnet: AddCoinMagnet(level); break;
      case PowerupType.TripleJump: AddTripleJump(); break;
      default: ApplicationUtil.LogWarning(type + " Not supported as a pickup"); break;
    }
  }

  /// <summary>
  /// Removes the specified powerup.
  /// </summary>
  /// <param name="type">Type.</param>
  public void Remove(PowerupType type)
  {
    switch(type)
    {
      case PowerupType.Shield: RemoveShield(); break;
      case PowerupType.CoinMagnet: RemoveCoinMagnet(); break;
      case PowerupType.TripleJump: RemoveTripleJump(); break;
      default: ApplicationUtil.LogWarning("Cannot remove " + type + " Not supported as a pickup"); break;
    }
  }

  /// <summary>
  /// Adds the shield.
  /// </summary>
  /// <param name="level">Level.</param>
  public void AddShield(int level)
  {
    // The shield is spawned and parented once, then reused; Reset reactivates it after TurnOff.
    if(!shield)
    {
      shield = SpawnManager.Instance.Spawn<Shield>(PlayerEffectType.Shield);
      shield.transform.SetParent(player.transform, false);
      // Placed at the default base, so it is not affected by collider height changes.
      shield.transform.position = player.Physics.DefaultBasePosition;
    }

    shield.Reset(level, player.shieldScale);
    
    // Notify
    WorldObject.Instance.NotifyPowerUp(PowerupType.Shield, true);
  }
  
  /// <summary>
  /// Removes the shield.
  /// </summary>
  public void RemoveShield()
  {
    // During the grace period this runs TurnOff again, which restarts the grace timer and plays
    // the pop again.
    if(HasProtectiveShield)
    {
      shield.TurnOff();
      
      // Notify
      WorldObject.Instance.NotifyPowerUp(PowerupType.Shield, false);
    }
  }
  
  /// <summary>
  /// Adds the magnet.
  /// </summary>
  /// <param name="level">Level.</param>
  public void AddCoinMagnet(float level)
  {
    if(!magnetTrail)
    {
      magnetTrail = SpawnManager.Instance.Spawn<ParticleSystem>(PlayerEffectType.MagnetTrailFX);
      magnetTrail.transform.SetParent(player.transform, false);
      magnetTrail.transform.position = player.Physics.CenterPosition;
    }
    
    magnetTrail.Play();
    MagnetStrength = level;
    
    // Notify
    WorldObject.Instance.NotifyPowerUp(PowerupType.CoinMagnet, true);
  }
  
  /// <summary>
  /// Removes the magnet.
  /// </summary>
  public void RemoveCoinMagnet()
  {
    // Strength is zeroed unconditionally, but the notification is sent only if the trail was
    // playing.
    MagnetStrength = 0;
    if(magnetTrail && magnetTrail.isPlaying)
    {
      magnetTrail.Stop();
      
      // Notify
      WorldObject.Instance.NotifyPowerUp(PowerupType.CoinMagnet, false);
    }
  }

  /// <summary>
  /// Adds the higher jumping powerup
  /// </summary>
  public void AddTripleJump()
  {
    // This notifies even when triple jump is already active.
    allowedJumps = 3;
    WorldObject.Instance.NotifyPowerUp(PowerupType.TripleJump, true);
  }

  /// <summary>
  /// Removes the higher jumping powerup
  /// </summary>
  public void RemoveTripleJump()
  {
    if(allowedJumps != 2)
    {
      allowedJumps = 2;
      WorldObject.Instance.NotifyPowerUp(PowerupType.TripleJump, false);
    }
  }

  /// <summary>
  /// Removes all powerup states.
  /// </summary>
  public void RemoveAll()
  {
    RemoveShield();
    RemoveCoinMagnet();
    RemoveTripleJump();
  }
}
