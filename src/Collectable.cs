/*
 * Serves as the base for pickups. Collect registers the object with GameSession.Data, credits
 * coinValue and plays the exit. TweenOut disables the collider, plays the sound, scales the object
 * to zero over 0.35 seconds and then deactivates it. Restore reverses each of those steps.
 */
using UnityEngine;
using DG.Tweening;
using Malee.Hive.Components;

[RequireComponent(typeof(Collider2D))]
public class Collectable : MonoBehaviour, ISessionObject {

    [SerializeField]
    protected SoundClip collectSound;
    protected Collider2D collider2d;

    private int coinValue;
    private Transform _cachedTransform;

    private Transform CachedTransform {
        get {
            // Looks up the transform on first use and reuses it afterwards.
            if (_cachedTransform == null) { _cachedTransform = transform; }
            return _cachedTransform;
        }
    }
    
    protected virtual void Awake()
    {
        collider2d = GetComponent<Collider2D>();        
    }
    
    protected virtual void Start() {
        // Example: the default PICKUP_VALUE of 10 with a world CoinMultiplier of 2 gives 20.
        coinValue = ParseUtility.Instance.TryGetData("PICKUP_VALUE", 10) * WorldObject.Instance.WorldData.CoinMultiplier;
    }

    public virtual void Collect(Player player, Collider2D collider) {
        GameSession.Data.Add(this, false);   
        GameSession.User.goldenMos.AddSession(coinValue, true, true);
        TweenOut();
    }
    
    protected virtual void TweenOut() {
        collider2d.enabled = false;
        collectSound.Play();
        CachedTransform.DOScale(Vector3.zero, 0.35f).OnComplete(()=>
        {
            // Deactivation waits for the shrink tween to complete.
            gameObject.SetActive(false);
        } );
    }

    public virtual bool Restore()
    {
        gameObject.SetActive(true);
        collider2d.enabled = true;
        // Needed because TweenOut leaves the scale at zero.
        CachedTransform.localScale = Vector3.one;
        return true;
    }
}
