/*
 * Base class for frame-based animations. Subclasses supply the frame count, render a given frame
 * index and sort frames, while this class advances a fractional playhead at frameRate frames per
 * second between start and end. Update wraps or stops the playhead at the ends of the range. A
 * one-shot run ends in DoComplete, which pauses, calls OnComplete and may deactivate or destroy
 * the object.
 */
using System;
using UnityEngine;

namespace Malee.Hive.UI
{
  public abstract class UIAnimation : UIObject
  {
    public float frameRate    = 30;
    public LoopMode loop      = LoopMode.Loop;
    public bool     autoPlay  = true;
    public bool     autoUpdate= true;

    public Action   OnComplete;
    public CompleteMode complete = CompleteMode.None;

    public int      start;
    public int      end;

    private PlayMode           playMode;
    [SerializeField]
    [HideInInspector]
    private float              playhead;

    public abstract int totalFrames { get; }
    public bool isPlaying {
      get
      {
        return playMode == PlayMode.Play;
      }
    }

    public bool isStopped {
      get
      {
        return playMode == PlayMode.Stop;
      }
    }

    public bool isPaused {
      get
      {
        return playMode == PlayMode.Pause;
      }
    }

    protected override void Start()
    {
      base.Start();
      playhead = start;

      if (autoPlay)
      {
        Play();
      }
    }

    protected virtual void Update()
    {
      if (autoUpdate && isPlaying)
      {
        playhead     += frameRate * Time.deltaTime;

        // end is exclusive and 0 means the last frame; start 0 means frame 0. Example: with 20
        // frames, start 5 and end 10, the playhead runs from 5 to 9; passing 9 wraps to 5 in Loop
        // mode or stops on 9 in Once mode.
        var maxFrames = totalFrames - 1;
        var endFrame  = end   != 0 ? Mathf.Clamp(end - 1, 0, maxFrames)   : maxFrames;
        var startFrame= start != 0 ? Mathf.Clamp(start,   0, maxFrames)   : 0;

        if (playhead > endFrame)
        {
          switch (loop)
          {
            case LoopMode.Once:
              playhead = endFrame;
              DoComplete();
              break;

            case LoopMode.Loop:
              playhead = startFrame;
              break;
          }
        }
        else if (playhead < startFrame)
        {
          // This mirror case handles playback running backwards (a negative frameRate) or a
          // playhead that sits below the range.
          switch (loop)
          {
            case LoopMode.Once:
              playhead = startFrame;
              DoComplete();
              break;

            case LoopMode.Loop:
              playhead = endFrame;
              break;
          }
        }

        // The fractional playhead is floored, so at 30 frames per second with 60 updates a second
        // each frame is held for about two updates.
        RenderFrame(Mathf.FloorToInt(playhead));
      }
    }

    protected abstract void RenderFrame(int frame);
    public abstract void SortFrames();

    #region Play

    public virtual void Play()
    {
      playMode = PlayMode.Play;
    }
    #endregion

    #region Pause

    public virtual void Pause()
    {
      playMode = PlayMode.Pause;
    }
    #endregion

    #region Stop

    public virtual void Stop()
    {
      playMode = PlayMode.Stop;
      playhead = start;
    }
    #endregion

    #region SetFrame

    /// <summary>
    /// Pausing stops Update from moving the playhead again, and the frame is rendered right away,
    /// since Update renders only while playing.
    /// </summary>
    public virtual void SetFrame(int frame)
    {
      playhead = frame;
      Pause();
      RenderFrame(frame);
    }
    #endregion

    private void DoComplete()
    {
      // Pausing first stops further advancing. OnComplete then runs while the object is still
      // active, before any deactivation or destruction.
      Pause();

      if (OnComplete != null)
      {
        OnComplete();
      }

      switch (complete)
      {
        case CompleteMode.Deactivate:
          gameObject.SetActive(false);
          break;

        case CompleteMode.Destroy:
          Destroy(gameObject);
          break;
      }
    }

    public enum PlayMode
    {
      Stop      = 0,    // stop playback
      Pause     = 1,    // pause playback. don't update
      Play      = 2     // start playback
    }

    public enum LoopMode
    {
      Once,
      Loop
    }

    public enum CompleteMode
    {
      None,
      Deactivate,
      Destroy
    }
  }
}
