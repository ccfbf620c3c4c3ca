/*
 * A collectible that becomes happy when SetHappy is called: it plays a sound and animation, turns
 * off its collider, records itself in the session and awards its coin value. Restore, reached
 * through the session object interface, undoes this by re-enabling the collider, moving it back to
 * the position captured in Awake and removing it from the session's bro list.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class Bro : MonoBehaviour, ISessionObject
{
    public Vector2 jumpTarget;

    [SerializeField] SoundClip happySound;
    [Range(0, 4.0F)]
    public float  jumpTime = 0.6F;

    int coinValue;

    Animator animator;
    BoxCollider2D boxCollider;

    Vector3 origin;

    bool ISessionObject.Restore ()
    {
        this.boxCollider.enabled = true;
        this.transform.position  = origin;

        GameSession.Data.RemoveBro(this);
        this.animator.Play("BroNormal");
        return true;
    }

    void Awake ()
    {
        this.animator     = GetComponent<Animator>();
        this.boxCollider  = GetComponent<BoxCollider2D>();

        this.origin       = this.transform.position;

        if (this.jumpTarget == Vector2.zero)
        { ApplicationUtil.LogWarning(this + " Bro has invalid jump target!"); }
    }

    void Start ()
    {
        // If the BRO_VALUE lookup yields the 10 passed to it and a Hard world's multiplier lookup
        // yields its 2, this bro is worth 20 coins.
        this.coinValue = ParseUtility.Instance.TryGetData("BRO_VALUE", 10) * WorldObject.Instance.WorldData.CoinMultiplier;
    }

    public void SetHappy ()
    {
        this.happySound.Play();

        this.animator.SetTrigger("Happy");
        this.boxCollider.enabled = false;

        GameSession.Data.Add(this, false);
        GameSession.Data.AddBro(this);

        GameSession.User.goldenMos.AddSession(coinValue, true, true);
    }

    public void PlayHappy (float offset)
    {
        this.animator.Play("BroHappy", 0, offset);
    }
}
