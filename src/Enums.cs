/*
 * Enumerations shared across the game: difficulties, power-ups, store item kinds, checkpoint
 * states, effects, UI items and social networks.
 */
using System;

public enum Difficulty { None, Easy, Hard, Nightmare }

public enum PowerupType { Shield, CoinMagnet, TripleJump }

public enum IAPType { CoinBoost, World, Powerup, Advertisement, Checkpoint, MoEverything }

public enum CheckpointState { None, NotUnlocked, AdSkipped, Unlocked, UnlockedWithVideo }

public enum EffectType { LandFX, JumpFX, CoinFX, DeathFX, HairBurst, CoinFountain, CoinPopup, ShieldPickupFX, ShieldPopFX, CoinMagnetPickupFX, TripleJumpPickupFX }

public enum PlayerEffectType { Shield, MagnetTrailFX, TripleJumpExplodeFX }

public enum UIType { MessagePopup, HighScoreItem }

public enum SocialNetwork { Facebook, Twitter, GameCenter, Google_Play, Native }

/// <summary>
/// Flags: the values are powers of two so they can be combined, e.g. CameraMovement | Origin is 5.
/// </summary>
[Flags]
public enum ParallaxType { CameraMovement = 1, CameraPosition = 2, Origin = 4, Fixed = 8 }
