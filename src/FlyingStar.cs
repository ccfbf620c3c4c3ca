using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;
using DG.Tweening;
using UnityEngine.UI;
using Malee.Hive.Components;

[RequireComponent(typeof(Rigidbody2D), typeof(Trail), typeof(Image))]
public class FlyingStar : MonoBehaviour
{
    private Rigidbody2D body;
    private Image image;
    private Trail trail;

    private void Awake()
    {
        this.image = GetComponent<Image>();
        this.trail = GetComponent<Trail>();
        this.body = GetComponent<Rigidbody2D>();
	}

    public void Play(float angle)
    {
        // The integer overload of Random.Range gives an x from -150 to 149.
        Vector2 position = Vector2.right * Random.Range(-150, 150);
        var delta = Vector2.up * 250 + position;
        // This maps x to 0..1. PingPong then makes the star largest at the centre: x = -150 gives
        // scale 0.5, x = 0 gives 1.0, and x = 150 gives 0.5.
        float time = Mathf.InverseLerp(-150, 150, position.x);
        image.color = new Color(1, 1, 1, 0);
        image.rectTransform.anchoredPosition = delta;
        transform.localScale = Vector3.one * (0.5f + Mathf.PingPong(time, 0.5f));
        transform.localRotation = Quaternion.Euler(0, 0, angle);
        // The impulse has magnitude 10 and points along the star's rotated up direction.
        Vector2 force = transform.localRotation * (Vector3.up * 10) ;

        // The trail is cleared so a reused star does not show its earlier path.
        trail.ClearSystem(true);
        
        trail.TrailData.UsingSimpleSize = true;
        trail.TrailData.SimpleSizeOverLifeEnd = 0.0f;
        body.velocity = Vector2.zero;
        body.angularVelocity = 0;
        body.AddForce(force, ForceMode2D.Impulse);
        // The spin torque is proportional to the launch angle, so an angle of 0 launches straight
        // up with no spin.
        body.AddTorque(angle * 2);
        float duration = Random.Range(2f, 3f);
        image.DOColor(Color.white, 0.25f);
        transform.DOScale(Vector3.zero, duration).SetEase(Ease.InOutCubic).OnUpdate(() => 
        {
            // Every tween update sets the trail's starting width to half the star's current x
            // scale.
            trail.TrailData.SimpleSizeOverLifeStart = transform.localScale.x * 0.5f;
        });
        SpawnManager.Instance.Despawn(this, duration);
    }
}
