/*
 * Polls every frame whether the object overlaps the main camera's view and raises onVisibility
 * with the new state on each change. It tests the Renderer's bounds or, when the object has none,
 * its bare position.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tells whether the object is in the main camera's view, and when that changes.
/// </summary>
public class VisibilityCallback : MonoBehaviour
{
    [Serializable]
    public class VisibilityEvent : UnityEvent<bool> { }

    public VisibilityEvent onVisibility = new VisibilityEvent();

    public bool isVisible { get; private set; }

    private void Update()
    {
        Camera camera = Camera.main;
        if (camera && IsInView(camera) != isVisible)
        {
            // SendMessage also reaches same-named methods on other components of this GameObject.
            // isVisible starts false, so an object already in view reports true on its first
            // frame.
            SendMessage(isVisible ? "BecameInvisible" : "BecameVisible", SendMessageOptions.DontRequireReceiver);
        }
    }

    private bool IsInView(Camera camera)
    {
        Renderer render = GetComponent<Renderer>();
        Bounds bounds = render ? render.bounds : new Bounds(transform.position, Vector3.zero);
        Vector3 min = camera.ViewportToWorldPoint(Vector3.zero);
        Vector3 max = camera.ViewportToWorldPoint(Vector3.one);
        return bounds.max.x >= min.x && bounds.min.x <= max.x && bounds.max.y >= min.y && bounds.min.y <= max.y;
    }

    private void BecameVisible()
    {
        isVisible = true;
        onVisibility.Invoke(true);
    }

    private void BecameInvisible()
    {
        isVisible = false;
        onVisibility.Invoke(false);
    }
}
