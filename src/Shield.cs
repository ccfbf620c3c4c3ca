using DG.Tweening;
using DG.Tweening.Core.Easing;

using Malee.Hive.Components;
using UnityEngine;

/// <summary>
/// Behaviour to distuinguish the shield pickup FX object.
/// </summary>
public class Shield : MonoBehaviour
{
  #region SerializeField

  /// <summary>
  /// Color renderer.
  /// </summary>
  [SerializeField]
  private SpriteRenderer spriteRenderer;
  
  /// <summary>
  /// Pop clip.
  /// </summary>
  [SerializeField]
  private SoundClip popSound;
  
  /// <summary>
  /// Impact clip.
  /// </summary>
  [SerializeField]
  private SoundClip impactSound;

  #endregion

  /// <summary>
  /// Shield color.
  /// </summary>
  private Color color;

  /// <summary>
  /// Ease function.
  /// </summary>
  private EaseFunction alphaEase;

  /// <summary>
  /// Scale vector.
  /// </summary>
  private Vector3 scale;

  /// <summary>
  /// Target scale of the shield. ie 1.0f
  /// </summary>
  private float targetScale;

  /// <summary>
  /// Indicates if this shield can animate.
  /// </summary>
  private bool canAnimate;

  /// <summary>
  /// Elapsed animation time.
  /// </summary>
  private float time;
  
  /// <summary>
  /// Number of times the shield can be hit.
  /// </summary>
  private int hits;

  /// <summary>
  /// Time that time this was disabled
  /// </summary>
  private float disableTime;

  #region Properties

  /// <summary>
  /// Indicates if the shield has turned off withing a somewhat short time.
  /// This is important because the shield does have a small grace period to where
  /// it can protect one more time after this has been turned off.
  /// </summary>
  public bool IsInGracePeriod
  {
    // disableTime starts at 0, so during the first 0.33 seconds of play a never-disabled shield
    // also counts as in grace.
    get { return Time.time - disableTime < 0.33f; }
  }

  /// <summary>
  /// Indicates this shield can protect
  /// </summary>
  public bool CanProtectRaw
  {
    get { return hits > 0; }
  }
  
  /// <summary>
  /// Indicates that this shield can protect.
  /// Returns true if there's remaining hits or
  /// it's in the grace period where it can protect after it's been disabled.
  /// </summary>
  public bool CanProtect
  {
    // This stays true for 0.33 seconds after TurnOff even with no hits left.
    get { return hits > 0 || IsInGracePeriod; }
  }

  #endregion

  #region Initialization

  /// <summary>
  /// Awake this instance.
  /// </summary>
  private void Awake()
  {
    color = Color.white;
    scale = Vector3.one;
    alphaEase = EaseManager.ToEaseFunction(Ease.InOutQuad);
  }

  #endregion
  
  /// <summary>
  /// Reset the shield with the specified hits and target scale
  /// </summary>
  /// <param name="hits">Hits.</param>
  /// <param name="targetScale">Target scale.</param>
  public void Reset(int hits, float targetScale)
  {
    this.hits = hits;
    gameObject.SetActive(true);
    canAnimate = true;
    this.targetScale = targetScale;
    this.color = Color.white;
    // The scale baseline is targetScale, and Update wobbles it up to targetScale plus 0.1.
    this.scale = Vector3.one * targetScale;
  }

  /// <summary>
  /// Absorbs a hit. This reduces the hit counter and also animates and plays sound.
  /// </summary>
  public void AbsorbHit()
  {
    hits--;
    // The last hit turns the shield off instead of animating; the activeSelf check avoids a second
    // pop.
    if(hits <= 0) 
    {
      if(gameObject.activeSelf)
        TurnOff();
    }
    else
    {
      // DOKill(true) completes running tweens, whose callbacks may set canAnimate to true; setting
      // it false afterwards must stay after this.
      transform.DOKill(true);
      transform.DOShakeScale(2f, 0.6f).OnComplete(() => canAnimate = true).SetEase(Ease.OutCirc);
      spriteRenderer.DOColor(Color.red, 0.12f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCirc);
      
      canAnimate = false;
      impactSound.Play();
    }
  }

  /// <summary>
  /// Turn off the shield and spawns a bubble pop FX.
  /// </summary>
  public void TurnOff()
  {
    GameUI.GetScreen<GameScreen>().activePowerPanel.Refresh();
    disableTime = Time.time;
    hits = 0;
    canAnimate = false;
    gameObject.SetActive(false);
    
    popSound.Play();
    // The effect uses the sprite position after deactivation; the transform is still readable.
    SingletonBehaviour<SpawnManager>.Instance.ParticleSystem(EffectType.ShieldPopFX, spriteRenderer.transform.position);
  }

  /// <summary>
  /// Custom ticker.
  /// </summary>
  private void Update()
  {
    if(canAnimate)
    {
      time += Time.deltaTime;
      // PingPong runs 0 to 3 and back every 2 seconds, and the eased value maps alpha between 0.6
      // and 1.0.
      float t = Mathf.PingPong(time * 3f, 3f);
      color.a = 0.6f + alphaEase(t, 3f, 0f, 0f) * 0.4f;
      
      // Different rates for sine and cosine let width and height wobble independently, each in 0
      // to 1.
      float x = 0.5f + Mathf.Sin(time * 5f) * 0.5f;
      float y = 0.5f + Mathf.Cos(time * 2.5f) * 0.5f;
      scale.x = Mathf.Lerp(targetScale, targetScale + 0.1f, x);
      scale.y = Mathf.Lerp(targetScale, targetScale + 0.1f, y);
      
      transform.localScale = scale;
      spriteRenderer.color = color;
    }
  }

  /// <summary>
  /// Automated event from jumping.
  /// </summary>
  public void OnPlayerJump()
  {
    transform.DOKill(true);
    // This squashes to 0.8 wide and 1.2 tall, then eases back to the last wobble scale. canAnimate
    // is cleared after DOKill for the same reason as in AbsorbHit.
    transform.localScale = targetScale * new Vector3(0.8f, 1.2f, 1f);
    transform.DOScale(scale, 0.5f).SetEase(Ease.OutElastic).OnComplete(() => canAnimate = true).SetDelay(0.05f);
    canAnimate = false;
  }

  /// <summary>
  /// Automated event from landing.
  /// </summary>
  public void OnPlayerLand()
  {
    transform.DOKill(true);
    transform.localScale = targetScale * new Vector3(1.4f, 0.6f, 1f);
    // This squashes to 1.4 wide and 0.6 tall, then eases back to the last wobble scale. canAnimate
    // is cleared after DOKill for the same reason as in AbsorbHit.
    transform.DOScale(scale, 0.7f).SetEase(Ease.OutElastic, 1.2f, 0.0f).OnComplete(() => canAnimate = true).SetDelay(0.05f);
    canAnimate = false;
  }
}
