/*
 * Tracks a chair's animation state alongside the Animator clips it plays. Awake caches the clip
 * hashes. TransitionOut marks the chair Busy, and only OnTransitionOut later moves it to Out, so
 * the state reads Busy for the whole outgoing clip.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BarbershopChair : MonoBehaviour {

	public enum State {
		Idle,
		Busy,
		Out,
		In
	}

	public State state { get; private set; }

	private Animator animator;
	private int inHash;
	private int idleHash;
	private int outHash;

	void Awake()
	{
		animator = GetComponent<Animator>();
		inHash = Animator.StringToHash("In");
		idleHash = Animator.StringToHash("Idle");
		outHash = Animator.StringToHash("Out");
	}

	public void TransitionOut()
	{
		state = State.Busy;
		animator.Play(outHash);
	}

	public void TransitionIn()
	{
		state = State.In;
		animator.Play(inHash);
	}

	public void Idle()
	{
		state = State.Idle;
		animator.Play(idleHash);
	}

	private void OnTransitionOut()
	{
		state = State.Out;
	}
}
