using System;
using System.Collections.Generic;

/// <summary>
/// One run of a world: the lives, the checkpoint reached and the objects to put back on a respawn.
/// </summary>
public static class GameSession
{
    public static Lives lives = new Lives();

    public static float bestProgress;

    public static int MaxLives { get; private set; }

    public static SessionData Data { get; private set; }

    public static CheckPoint checkpoint { get; private set; }

    public static UserData User
    {
        get { return TorravioData.User; }
    }

    public static bool HasCheckpoint
    {
        get { return checkpoint != null; }
    }

    /// <summary>
    /// The coin boost bought in the store multiplies the coins.
    /// </summary>
    public static int coinMultiplier
    {
        get { return User.coinBoost.HasValue ? User.coinBoost.valueInt : 1; }
    }

    public static void StartSession()
    {
        Data = new SessionData();
        checkpoint = null;
        bestProgress = 0f;
        MaxLives = ParseUtility.Instance.TryGetData(ParseUtility.BASE_LIVES, 3);
        lives.Value = MaxLives;
        User.goldenMos.ResetSession();
    }

    public static void EndSession()
    {
        Data = new SessionData();
        checkpoint = null;
        User.goldenMos.ResetSession();
    }

    public static void SetCheckpoint(CheckPoint checkpoint)
    {
        GameSession.checkpoint = checkpoint;
    }

    public static void AddListeners(Action<int, int> onLivesChanged, Action<GoldenMos> onGoldenMosChanged)
    {
        lives.OnChanged += onLivesChanged;
        User.goldenMos.OnChanged += onGoldenMosChanged;
    }

    public static void RemoveListeners(Action<int, int> onLivesChanged, Action<GoldenMos> onGoldenMosChanged)
    {
        lives.OnChanged -= onLivesChanged;
        User.goldenMos.OnChanged -= onGoldenMosChanged;
    }

    /// <summary>
    /// The lives left: compares as an int, tells (from, to) when it changes.
    /// </summary>
    public class Lives
    {
        public event Action<int, int> OnChanged;

        private int value;

        public int Value
        {
            get { return value; }
            set
            {
                int from = this.value;
                this.value = value;

                if (from != value && OnChanged != null)
                {
                    OnChanged(from, value);
                }
            }
        }

        public static implicit operator int(Lives lives)
        {
            return lives.value;
        }
    }

    /// <summary>
    /// The objects collected or triggered since the last checkpoint, and the bros that follow the player.
    /// </summary>
    public class SessionData
    {
        public readonly List<Bro> collectedBros = new List<Bro>();

        private readonly List<ISessionObject> objects = new List<ISessionObject>();

        // kept past a checkpoint (ClearObjects) until they are put back
        private readonly List<ISessionObject> persistent = new List<ISessionObject>();

        public void Add(ISessionObject obj, bool keepAtCheckpoint)
        {
            objects.Add(obj);

            if (keepAtCheckpoint)
            {
                persistent.Add(obj);
            }
        }

        /// <summary>
        /// Puts the objects back; those that say so (true) are done with.
        /// </summary>
        public void Restore()
        {
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                ISessionObject obj = objects[i];

                if (obj.Restore())
                {
                    objects.RemoveAt(i);
                    persistent.Remove(obj);
                }
            }
        }

        public void ClearObjects()
        {
            objects.RemoveAll(obj => !persistent.Contains(obj));
        }

        public void AddBro(Bro bro)
        {
            collectedBros.Add(bro);
        }

        public void RemoveBro(Bro bro)
        {
            collectedBros.Remove(bro);
        }

        public void ClearBros()
        {
            collectedBros.Clear();
        }
    }
}
