/*
 * A hazard that stays hidden from Awake until Move starts it sliding sideways at a set speed. It
 * plays its sound when it becomes visible, and once it has been seen and then leaves view, it
 * fades the sound and deactivates. Restore undoes all of this, putting it back at its starting
 * position and hidden, ready for the next session.
 */
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.Attributes;

[RequireComponent(typeof(VisibilityCallback))]
public class MovableHazard : Hazard, ISessionObject
{
	public Vector3 StartPosition { get; private set; }

    /// <summary>
    /// The x scale sign sets the direction, so a mirrored hazard moves left.
    /// </summary>
    public float Direction { get { return Mathf.Sign(transform.localScale.x); } }
	[MinMax(0)]
	public float speed;
	public SoundClip sound;
	private bool moving;
	private bool wasVisible;
	private VisibilityCallback visibility;

    public VisibilityCallback Visibility
    {
        get
        {
            // The component is looked up on first use and then cached.
            if (!visibility)
            {
				visibility = GetComponent<VisibilityCallback>();
            }
            return visibility;
        }
    }

	private void Awake()
    {
		moving = false;
		wasVisible = false;
		// The start position is recorded before the hazard is hidden, so Restore can return it
		// here.
		StartPosition = transform.position;
		gameObject.SetActive(false);
	}

	public void Move()
    {
		moving = true;
		if (Visibility)
        {
			// The listener is added on each Move and removed in Restore.
			Visibility.onVisibility.AddListener(OnVisibility);
		}
		else
        {
			ApplicationUtil.LogWarning(this + " MovableHazard has no visiblity component");
		}
		gameObject.SetActive(true);
	}

	public bool Restore()
    {
		if (Visibility)
        {
			Visibility.onVisibility.RemoveListener(OnVisibility);
		}
		StopSound(false);
		moving = false;
		wasVisible = false;
		transform.position = StartPosition;
		gameObject.SetActive(false);
        return true;
	}

	private void Update()
    {
        if (moving)
        {
            // Translate uses local space, and only while moving.
            transform.Translate(Vector3.right * speed * Direction * Time.deltaTime);
        }
    }

	private void OnVisibility(bool visible)
    {
		if (visible)
        {
			wasVisible = true;
            sound.Play();
		}
		else if (wasVisible && moving)
        {
			StopSound(true);
			gameObject.SetActive(false);
		}
	}

	private void StopSound(bool fadeOut)
    {
		// Stop is skipped when no AudioController instance exists.
		if (AudioController.DoesInstanceExist())
        {
			sound.Stop(fadeOut ? -1 : 0);
		}
	}
}
